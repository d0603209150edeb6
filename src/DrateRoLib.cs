using System;
using System.Runtime.InteropServices;

namespace DrateRo.AP
{
/// <summary>
/// ライブラリの戻り値のエラーコードを定義する列挙型
/// </summary>
public enum ERROR_CODE
{
	/// <summary>問題なく関数を実行した</summary>
	ERROR_OK = 0,

	/// <summary>TSDPEN_AP_Initialize関数初期化失敗</summary>
	ERROR_INIT_FAILED = - 1,

	/// <summary>ライブラリのdllファイル(DrateRo.dll)ロード失敗
	/// dllファイル不在や、バージョン違い等</summary>
	ERROR_DRATERO_LIC_DLL_NOT_FOUND = - 2,

	/// <summary>ライセンス認証失敗(ライセンス未認証 or ライセンス期間外 or ハードコードの違い)</summary>
	ERROR_LICENSE_VALIDATION_FAILED = - 3,

	/// <summary>ライセンス認証に成功したドメインと別のドメインと接続しようとした</summary>
	ERROR_BIND_FAILD = - 4,

	/// <summary>ライセンス認証に成功したライセンスのタイプと別のライセンスタイプで接続しようとした</summary>
	ERROR_LICENSE_TYPE_NOT_MATCH = - 5,

	/// <summary>本バージョンからは返されなくなった</summary>
	[Obsolete("此值已过时")]
	ERROR_LICENSE_NOT_BEGIN = - 6,

	/// <summary>本バージョンからは返されなくなった</summary>
	[Obsolete("此值已过时")]
	ERROR_LICENSE_EXPIRED = - 7,

	/// <summary>不明なエラー</summary>
	ERROR_UNKNOWN = - 8
};

/// <summary>
/// LEDの状態を定義する列挙型 （0x01: 青点灯／ 0x02: 緑点灯／ 0x04: 赤点灯／ 0x81: 青点滅／ 0x82:　緑点滅／ 0x84: 赤点滅／ 0x06：黄点灯／ 0x86：黄点滅／ 0x05：紫点灯／ 0x85：紫点滅／ 0x03：水色点灯／ 0x83：水色点滅／ 0x07：白点灯／ 0x87：白点滅）
/// </summary>
public enum LED_STATE_E
{
	/// <summary>
	/// Bit 0x01 is blue, 0x02 green and 0x04 red, and bit 0x80 switches from steady to flashing.
	/// For example, 0x81 is blue flashing, 0x06 (green|red) is yellow and 0x87 is white flashing.
	/// No value here is 0, which the native side rejects as a state.
	/// </summary>
	BLUE_LIGHT_ON = 0x01,
	BLUE_LIGHT_FLASHING = 0x81,
	GREEN_LIGHT_ON = 0x02,
	GREEN_LIGHT_FLASHING = 0x82,
	RED_LIGHT_ON = 0x04,
	RED_LIGHT_FLASHING = 0x84,
	/// <summary>
	/// Mixed colours are ORs of the primary bits: yellow 0x06 = 0x02|0x04, and its flashing form
	/// 0x86 = 0x06|0x80.
	/// </summary>
	YELLOW_LIGHT_ON = 0x06,
	YELLOW_LIGHT_FLASHING = 0x86,
	/// <summary>
	/// Pink is 0x05 = blue 0x01 | red 0x04, and 0x85 adds the flashing bit.
	/// </summary>
	PINK_LIGHT_ON = 0x05,
	PINK_LIGHT_FLASHING = 0x85,
	/// <summary>
	/// Light blue is 0x03 = blue 0x01 | green 0x02, and 0x83 adds the flashing bit.
	/// </summary>
	LIGHT_BLUE_LIGHT_ON = 0x03,
	LIGHT_BLUE_LIGHT_FLASHING = 0x83,
	/// <summary>
	/// White sets all three colour bits (0x07), and 0x87 adds the flashing bit.
	/// </summary>
	WHITE_LIGHT_ON = 0x07,
	WHITE_LIGHT_FLASHING = 0x87
};

/// <summary>
/// LEDの種類を定義する列挙型
/// </summary>
public enum LED_TYPE_E
{
	/// <summary>
	/// Types are numbered from 1 with no gaps, so the highest type value is also the number of LED
	/// types.
	/// </summary>
	POWER_ON_LED = 0x01,
	BLE_CONNECT_LED = 0x02,
	LOW_POWER_WARNING_LED = 0x03,
	CHARGING_LED = 0x04,
	STORAGE_FULL_LED = 0x05,
	/// <summary>
	/// This count sets SizeConst for tsdpen_rsp_get_pen_led_state_t.details, which is 5 entries. A
	/// new type added after STORAGE_FULL_LED must become the new LED_TYPE_NUM, or the marshalled
	/// array stays too short and the native layout no longer matches.
	/// </summary>
	LED_TYPE_NUM = STORAGE_FULL_LED
};

/// <summary>
/// TSDPEN_Set_Pen_LED_State()関数の戻り値のエラーコードを定義する列挙型
/// </summary>
public enum SET_PEN_LED_STATE
{
	/// <summary>成功</summary>
	TSDPEN_SET_PEN_LED_STATE_RES_SUCCESS = 0,
	/// <summary>typeの指定が不正</summary>
	TSDPEN_SET_PEN_LED_STATE_RES_NSP_TYPE = 1,
	/// <summary>stateの指定が不正</summary>
	TSDPEN_SET_PEN_LED_STATE_RES_NSP_STATE = 2,
	/// <summary>Tペンファームからの応答がエラーステータスの場合</summary>
	TSDPEN_SET_PEN_LED_STATE_RES_CONFIG_ERROR = 3,
	/// <summary>Tペンへの送信が失敗した場合</summary>
	TSDPEN_SET_PEN_LED_STATE_RES_SWITCH_FAILED = 4
}

/// <summary>
/// TSDPEN_Bluetooth_Disconnection_Reason()関数の戻り値を定義する列挙型
/// </summary>
public enum BLUETOOTH_DISCONNECTION_REASON
{
	/// <summary>bluetooth切断理由:長押し</summary>
	TSDPEN_PEN_DISCONNECT_REASON_LONG_PRESS = 0,
	/// <summary>bluetooth切断理由:トリガ離し</summary>
	TSDPEN_PEN_DISCONNECT_REASON_TRIGGER_REST = 1,
	/// <summary>bluetooth切断理由:USBアンプラグ</summary>
	TSDPEN_PEN_DISCONNECT_REASON_USB_UNPLUG = 2,
	/// <summary>bluetooth切断理由:低電力状態</summary>
	TSDPEN_PEN_DISCONNECT_REASON_LOW_POWER = 3,
	/// <summary>bluetooth切断理由:コマンド経由で切断</summary>
	TSDPEN_PEN_DISCONNECT_REASON_COMMAND = 4,
	/// <summary>bluetooth切断理由:タイムアウトによる切断(非コネクション状態でトリガを引いた場合の切断含む)</summary>
	TSDPEN_PEN_DISCONNECT_REASON_TIMEOUT_TRIGGER = 5
};

/// <summary>
/// LEDの状態を格納する構造体
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct led_list_unit_s
{
	/// <summary>LED種別</summary>
	public byte type;
	/// <summary>LED状態(state = 0はエラーとなる)</summary>
	public byte state;
};

/// <summary>
/// TSDPEN_Buzzer_Set関数の引数を格納する構造体
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct tsdpen_buzzer_set_t
{
	/// <summary>Tペンブザー情報有効/無効（0:無効/1:有効）</summary>
	public uint onoff;
	/// <summary>blink単体オン時間（単位：ms）</summary>
	public uint buzz_freq;
	/// <summary>blink単体オフ時間（単位：ms）</summary>
	public uint buzz_time;
	/// <summary>多連blinkの間隔時間(単位: ms)</summary>
	public uint buzz_interval_ms;
	/// <summary>多連blink個数（単位：個）</summary>
	public uint once_buzz_count;
	/// <summary>指定した値が有効か判定するフラグ（0x0000：単体blinkを利用/0x0001：多連blinkを利用/それ以外：エラー）</summary>
	public uint once_valid;
};

/// <summary>
/// TSDPEN_Set_Timeout_Val()関数の戻り値のエラーコードを定義する列挙型
/// </summary>
public enum SET_TIMEOUT_VAL
{
	/// <summary>成功</summary>
	TSDPEN_TIME_SET_TIMEOUT_VALUE_RES_SUCCESS = 0,
	/// <summary>Tペンへの送信が失敗した場合(コマンド投入失敗など。内部エラーの場合のみ発生)</summary>
	TSDPEN_TIME_SET_TIMEOUT_VALUE_RES_FAULT = 1,
	/// <summary>引数が不正（250ミリ秒-300秒を超える値を指定した場合等）</summary>
	TSDPEN_TIME_SET_TIMEOUT_VALUE_RES_ILLEGAL_VALUE = 2
};

/// <summary>
/// TSDPEN_Set_Buzzer()関数の戻り値のエラーコードを定義する列挙型
/// </summary>
public enum SET_BUZZER
{
	/// <summary>成功</summary>
	TSDPEN_BUZZER_SET_SUCCESS = 0,

	/// <summary>周波数の指定が（1000以下 or 4000以上）かつ（2000以外）</summary>
	TSDPEN_BUZZER_SET_FREQ_ERROR = 1,

	/// <summary>ブザー鳴動時間の指定が1以下</summary>
	TSDPEN_BUZZER_SET_BUZZ_TIME_ERROR = 2,

	/// <summary>周波数、ブザー鳴動時間のどちらもNSP</summary>
	TSDPEN_BUZZER_SET_FREQ_BUZZ_TIME_ERROR = 3,

	/// <summary>ONOFFだけのときはOKとするが、ON/OFF指定がSETON/SETOFF/USEDフラグでない場合はエラーを返す</summary>
	TSDPEN_BUZZER_SET_NSP = 4
};

/// <summary>
/// TSDPEN_Get_Pen_HdwrDist()関数の戻り値のエラーコードを定義する列挙型
/// </summary>
public enum GET_PEN_HDWRDIST
{
	/// <summary>成功時</summary>
	TSDPEN_GET_PEN_HDWRDIST_RES_SUCCESS = 0,
	/// <summary>Tペンへの送信が失敗した場合(Tペンとの通信に失敗した場合)</summary>
	TSDPEN_GET_PEN_HDWRDIST_RES_REMOTE_FAULT = 1,
	/// <summary>非コネクション状態等でTペンからのレスポンスがなかった場合</summary>
	TSDPEN_GET_PEN_HDWRDIST_RES_NO_RSP = 2
};

/// <summary>
/// TSDPEN_Set_Pen_HdwrDist()関数の引数で渡されていた構造体
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct hdwrdist_set_ts_t
{
	/// <summary>BAT電池残量取得エリアに格納されたデータをすべて取得するかどうか（0固定）</summary>
	public Boolean is_get_all;
	/// <summary>ハードウェア計測回数格納領域から取得を開始するデータのRTC値</summary>
	public uint st_rtc;
	/// <summary>取得するハードウェア計測回数格納領域のデータ数（指定した値が0の場合は8件取得する）</summary>
	public Byte day;
};

/// <summary>
/// ハードウェア計測回数構造体
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct hdwrdist_list_unit_t
{
	/// <summary>RTC経過時間（T鉛筆を起動してからの経過時間）</summary>
	public uint rtc;
	/// <summary>ハードウェア計測回数（値範囲 0x0～0xFFFF_FFFF（2の32乗-1））</summary>
	public uint hdwr_evt_cnt;
};

/// <summary>
/// ハードウェア計測回数から成る構造体配列
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct hdwrdist_list_t
{
	/// <summary>構造体配列の格納件数（1〜30件）</summary>
	public uint list_cnt;
	/// <summary>ハードウェア計測回数の値が格納された構造体配列（最大30件まで格納）</summary>
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
	public hdwrdist_list_unit_t[] list;
};

/// <summary>
/// TSDPEN_Get_Pen_HdwrDist()関数の引数で渡されていた構造体
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct tsdpen_rsp_get_pen_hdwrdist_t
{
	/// <summary>戻り値</summary>
	public GET_PEN_HDWRDIST res;
	/// <summary>ハードウェア計測回数データが格納された構造体ポインタ</summary>
	public hdwrdist_list_t p_list;
};

/// <summary>
/// TSDPen_Get_Pen_LED_State()関数の戻り値のエラーコードを定義する列挙型
/// </summary>
public enum GET_PEN_LED_STATE
{
	/// <summary>成功</summary>
	TSDPEN_GET_PEN_LED_STATE_RES_SUCCESS = 0,
	/// <summary>不正な応答を受けた場合</summary>
	TSDPEN_GET_PEN_LED_STATE_RES_REMOTE_FAULT = 1,
	/// <summary>無応答</summary>
	TSDPEN_GET_PEN_LED_STATE_RES_NO_RSP = 2
};

/// <summary>
/// TSDPen_Get_Pen_LED_State()関数の引数で渡されていた構造体
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct tsdpen_rsp_get_pen_led_state_t
{
	/// <summary>戻り値</summary>
	public GET_PEN_LED_STATE res;
	/// <summary>LEDの状態</summary>
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)LED_TYPE_E.LED_TYPE_NUM)]
	public led_list_unit_s[] details;
};

/// <summary>
/// TSDPEN_Get_Pen_Name()関数の戻り値のエラーコードを定義する列挙型
/// </summary>
public enum GET_PEN_NAME
{
	/// <summary>成功</summary>
	TSDPEN_GET_PEN_NAME_RES_SUCCESS = 0
};

/// <summary>
/// TSDPEN_Get_Pen_Name()の呼び出し成功時の戻り値として渡される構造体
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct tsdpen_rsp_get_pen_name_t
{
	/// <summary>戻り値</summary>
	public GET_PEN_NAME res;
	/// <summary>端末名 (24Byteのナル終端 ASCII文字列 返却時は常に24Byte数)　末尾の文字がナル文字ではない場合はアプリ側で何らかの処理かを行ってください。　</summary>
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
	public byte[] name;
};

/// <summary>
/// TSDPEN_Set_Pen_Name()関数の戻り値エラーコードを定義する列挙型
/// </summary>
public enum SET_PEN_NAME
{
	/// <summary>成功</summary>
	TSDPEN_SET_PEN_NAME_RES_SUCCESS = 0,
	/// <summary>失敗</summary>
	TSDPEN_SET_PEN_NAME_RES_FAULT = 1
};

/// <summary>
/// TSDPEN_Set_Pen_Name()の戻り値として渡される構造体
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct tsdpen_rsp_set_pen_name_t
{
	/// <summary>戻り値</summary>
	public SET_PEN_NAME res;
};

/// <summary>
/// TSDPEN_Get_Timeout_Val()関数の戻り値エラーコードを定義する列挙型
/// </summary>
public enum GET_TIMEOUT_VAL
{
	/// <summary>成功</summary>
	TSDPEN_TIME_GET_TIMEOUT_VALUE_RES_SUCCESS = 0
};

/// <summary>
/// TSDPEN_Get_Timeout_Val()の呼び出し成功時の戻り値として渡される構造体
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct tsdpen_rsp_get_timeout_val_t
{
	/// <summary>戻り値</summary>
	public GET_TIMEOUT_VAL res;

	/// <summary>非通信状態が続いた場合自動でTペン電源をOFFにする時間(0〜1800sec。0はタイマ設定無し)</summary>
	public ushort ttv;
};

/// <summary>
/// TSDPEN_Battery_Changedで渡される構造体
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct tsdpen_battery_changed_t
{
	/// <summary>Tペン電池残量(0～100)</summary>
	public byte charge;
};

/// <summary>
/// TSDPEN_Set_Buzzer()の呼び出し成功時の戻り値として渡される構造体
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct tsdpen_rsp_set_buzzer_t
{
	/// <summary>戻り値</summary>
	public SET_BUZZER res;
};

/// <summary>
/// TSDPEN_Set_Pen_LED_State()の呼び出し成功時の戻り値として渡される構造体
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct tsdpen_rsp_set_pen_led_state_t
{
	/// <summary>戻り値</summary>
	public SET_PEN_LED_STATE res;
};

/// <summary>
/// Temporary LED override sent to the native library. Every field is one byte, so Sequential layout
/// gives 5 bytes with no padding, in declaration order.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct led_tmp_state_s
{
	/// <summary>
	/// Takes a LED_TYPE_E value (1 to 5) stored as a byte.
	/// </summary>
	public byte type; /* LED種別 */
	/// <summary>
	/// Takes a LED_STATE_E value stored as a byte. All of those values fit in 8 bits, and 0 is
	/// treated as an error.
	/// </summary>
	public byte state; /* LED状態(state= 0はエラーとなる) */
	/// <summary>
	/// U1 marshals this bool as a single byte. Without it the default Boolean marshalling is a
	/// 4-byte BOOL, which would shift is_contd and time_sec.
	/// </summary>
	[MarshalAs(UnmanagedType.U1)]
	public Boolean is_enable; /* 一時上書き機能の有効/無効（True:有効/False：無効） */
	/// <summary>
	/// U1 is needed here for the same reason: it keeps this flag at one byte so time_sec stays at
	/// offset 4.
	/// </summary>
	[MarshalAs(UnmanagedType.U1)]
	public Boolean is_contd; /* 処理継続の有無（True:有効/False：無効） */
	/// <summary>
	/// Seconds held in a byte, so the longest duration that can be expressed is 255.
	/// </summary>
	public byte time_sec; /* 継続秒数 */
};

/// <summary>
///　TSDPEN_Set_Timeout_Val()関数の呼び出し成功時の戻り値として渡される構造体
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct tsdpen_rsp_set_timeout_val_t
{
	/// <summary>戻り値</summary>
	public SET_TIMEOUT_VAL res;
};

/// <summary>
/// TSDPEN_Bluetooth_Disconnection_Reason()の呼び出し成功時の戻り値として渡される構造体
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct tsdpen_rsp_bluetooth_disconnection_reason_t
{
	/// <summary>戻り値</summary>
	public BLUETOOTH_DISCONNECTION_REASON res;
}
}
