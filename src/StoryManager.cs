/*
 * Chooses which story to show from the player's story time, and opens the story panel only when
 * that story is newer than any shown before. The last shown id lives in a static field, so it
 * holds across calls until the process restarts.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using sys;
using login;


public class StoryManager
{
	private static int hasShowMaxID = -1;
	//打开剧情
	public static void Open(int id)
	{
		PanelManager.Open<StoryPanel>(id);
	}
	//加载剧情配置，返回已到开始时间的最大剧情id
	public static int GetMaxIDByStoryTime(long storyTime)
	{
		//读取剧情配置
		Dictionary<int, config.Story> dic = CfgManager.Get<config.Story> ();

		//默认-1
		int maxID = -1;
		//遍历数据，读取剧情信息
		foreach (config.Story cfg in dic.Values) {
			DateTime start = new DateTime (cfg.time.year, cfg.time.month, cfg.time.day);
			//转换为时间戳
			long ltime = TimeUtils.DateTimeToStamp(start);
			//判定剧情开始时间，更新id
			if (storyTime >= ltime && cfg.id > maxID) {
				maxID = cfg.id;
			}
		}

		// This is the highest id whose configured start date is at or before storyTime, or -1 when
		// none has started yet.
		return maxID;
	}

	//检查并打开剧情
	public static int CheckAndOpen(long storyTime)
	{
		//读取配置信息
		int maxID = GetMaxIDByStoryTime (storyTime);
		//比较读取的id，如果更新则打开剧情panel
		if (maxID > hasShowMaxID) {
			PanelManager.Open<StoryPanel> (maxID);
			hasShowMaxID = maxID;
			return maxID;
		}
		// -1 means nothing new was opened.
		return -1;
	}
}
