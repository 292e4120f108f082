/*
 * Plays a story config as a sequence of tips, each showing text and an optional image. Next
 * advances to the next tip and closes the panel after the last one. Update fades each tip's text
 * in, holds it, fades it out, and then moves on.
 */
using UnityEngine;
using UnityEngine.UI;
using config;


//剧情
public class StoryPanel : BasePanel{

	//ui控件
	private Text text;
	private Image image;

	//配置信息
	private Story cfg;
	//开始时间
	private float startTime;
	//当前显示的剧情条目
	private int index = -1;
	//显示时间
	public float SHOW_TIME = 3f;
	public float FADEIN_TIME = 0.3f;
	//渐变持续时间
	public float FADEOUT_TIME = 0.05f;

	//初始化
	public override void OnInit(params object[] args)
	{
		skinPath = "UIPrefab/Story/StoryPanel";
		layer = PanelManager.Layer.Panel;
		unloadPrefab = false;
		aniStyle = PanelManager.AniStyle.None;
	}

	//组件，参数获取，下一条
	public override void OnShow(params object[] args)
	{
		//控件获取
		text = skin.transform.Find ("Text").GetComponent<Text> ();
		image = skin.transform.Find ("Image").GetComponent<Image> ();
		
		//参数获取
		int id = (int)args [0];
		cfg = CfgManager.Get<Story> (id);
		if (cfg == null) {
			Debug.LogError("StoryPanel 获取配置失败 id="+id);
		}

		//下一条显示
		Next ();
		PanelManager.closeSceneMask ();

		//临时设置不显示panel
		if (Global.isNotShowStory) {
			Close();
		}
	}

	//next显示
	private void Next()
	{
		index++;
		//如果是最后一条则退出
		if (index >= cfg.tips.Length) {
			Close();
			return;
		}

		//记录时间
		startTime = Time.time;
		//读取剧情的数据
		string t = cfg.tips[index].text;
		//图片路径
		string i = cfg.tips[index].img;

		text.text = t;//文字描述
		//设置图片信息，判空，添加资源路径，当图片存在时候才显示
		if (i != null && i != string.Empty) {
			string imgPath = Global.storyImagePath+i;
			ResManager.LoadSprite(imgPath, skin.gameObject, delegate(Sprite sp, string path) {
				image.sprite = sp;
			});
		}
	}

	public void Update()
	{
		//渐变颜色，更换剧情
		bool needWait = false;
		if (index >= 0) {
			//已经显示的时间
			float dis = Time.time - startTime;
			//获取渐变比例,文字颜色
			float rate = Mathf.Clamp ((dis-FADEIN_TIME)/FADEIN_TIME, 0, 1);
			//设置文字颜色
			Color c = text.color;
			c.a = rate;
			text.color = c;

			needWait = rate < 0.999999f;
		}

		if (index >= 0 && !needWait) {
			// This counts down from SHOW_TIME. With 3 s and 0.3, the alpha stays 1 until 2.4 s and
			// reaches 0 at 2.7 s.
			float dis = SHOW_TIME - Time.time + startTime;
			float rate = Mathf.Clamp ((dis-FADEIN_TIME)/FADEIN_TIME, 0, 1);

			Color c = text.color;
			c.a = rate;
			text.color = c;
		}

		//显示时间到则下一条
		if (index >= 0 && Time.time-startTime > SHOW_TIME) {
			Next ();
		}
	}
}
