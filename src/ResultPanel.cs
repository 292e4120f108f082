/*
 * Shows the end-of-battle result from the battle.MsgBattleResult passed as the first argument. It
 * picks the win or lost image by comparing winCamp with the player tank's camp, and fills in the
 * formatted story time and coin count. The OK button closes the battle through BattleManager and
 * then this panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResultPanel : BasePanel {

	Image winImage;
	Image lostImage;
	Button okBtn;

	Text storyText;
	Text coinText;


	public override void OnInit(params object[] args) {
		skinPath = "UIPrefab/Battle/ResultPanel";
		layer = PanelManager.Layer.Tip;
	}

	public override void OnShow(params object[] args) {

		// The cast throws if args[0] is missing or of another type.
		battle.MsgBattleResult msg = (battle.MsgBattleResult)args[0];

		winImage = skin.transform.Find("WinImage").GetComponent<Image>();
		lostImage = skin.transform.Find("LostImage").GetComponent<Image>();
		okBtn = skin.transform.Find("OkBtn").GetComponent<Button>();

		storyText = skin.transform.Find("StoryText").GetComponent<Text>();
		coinText = skin.transform.Find("CoinText").GetComponent<Text>();

		okBtn.onClick.AddListener(OnOkClick);

		// Without a tank of the player's own, the battle shows as lost.
		if(TankManager.GetPlayerTank() != null && msg.winCamp == TankManager.GetPlayerTank().camp) {
			winImage.gameObject.SetActive(true);
			lostImage.gameObject.SetActive(false);
		} else {
			winImage.gameObject.SetActive(false);
			lostImage.gameObject.SetActive(true);
		}

		storyText.text = TimeUtils.StampToString(msg.storyTime);
		coinText.text = msg.coin.ToString();
	}

	public void OnOkClick() {
		BattleManager.Close();
		Close();
	}

}
