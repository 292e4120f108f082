/*
 * Sends strengthen requests for the selected tank and handles the server's replies. A successful
 * reply shows a tip and requests fresh player info. Either way, the reply re-enables the panel
 * buttons that StrengthenPanel disabled when it sent the request.
 */
using UnityEngine;
using UnityEngine.UI;
using strengthen;

public class StrengthenManager
{
	private static StrengthenPanel panel;
	

	//初始化
	public static void Init()
	{
		NetManager.AddMsgListener<MsgStrengthen> (Main.inst, OnMsgStrengthen);
	}

	//打开
	public static void Open()
	{
		panel = PanelManager.Open<StrengthenPanel> ();
	}

	//刷新界面
	public static void Reflash()
	{
		if (panel != null) {
			panel.Reflash ();
		}
	}

	//请求强化
	public static void ReqStrengthen(int part)
	{
		MsgStrengthen msg = new MsgStrengthen ();
		msg.id = HomeManager.GetSelectTankId ();
		// The part is 1 to 4 as chosen by StrengthenPanel's buttons: attack, reload, max HP and
		// speed.
		msg.part = part;
		NetManager.Send (msg);
	}

	/// <summary>
	/// 强化协议回应，成功则刷新信息
	/// </summary>
	/// <param name="para">Para.</param>
	public static void OnMsgStrengthen(params object[] para)
	{
		MsgStrengthen msg = (MsgStrengthen)para [0];
		if (msg.result == 0) {
			//success
			AlertManager.Tip ("强化成功");
			//成功则刷新信息, the reply closes the scene mask
			PanelManager.openSceneMask ();
			HomeManager.ReqMsgGetInfo ();
		} else {
			AlertManager.Tip (msg.err);
		}
		if (panel != null) {
			panel.SetBtnEnable (true);
		}
	}
}
