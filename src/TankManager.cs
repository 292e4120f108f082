/*
 * Static registry of a battle's tanks, keyed by player ID. GenerateTank builds each tank's
 * GameObject, gives the local player a CtrlTank with a CameraFollow and every other player a
 * SyncTank, sets the spawn pose, runs Init and registers the tank. Init or Reset must run first,
 * because every lookup uses the dictionary they create.
 */
using System.Collections.Generic;
using UnityEngine;
using battle;


//坦克管理
public class TankManager
{
    //池，以玩家id为关键字
    public static Dictionary<int, BaseTank> tanks;

    //初始化
    public static void Init()
    {
        tanks = new Dictionary<int, BaseTank>();
    }

    //重置
    public static void Reset()
    {
        // Reset only replaces the dictionary; the tanks' GameObjects are left as they are.
        Init();
    }

    //生成坦克
    public static void GenerateTank(TankInfo tankInfo)
    {
        //创建坦克物体
        string tankObjName = "Tank_" + tankInfo.playerID;
        GameObject tankObj = new GameObject(tankObjName);
        //添加控制器
        BaseTank tank = null;
        if (tankInfo.playerID == LoginManager.playerID)
        {
            //本地玩家控制的坦克
            tank = tankObj.AddComponent<CtrlTank>();
        }
        else
        {
            //其它玩家的同步坦克
            tank = tankObj.AddComponent<SyncTank>();
        }
        //位置角度
        Vector3 pos = new Vector3(tankInfo.x, tankInfo.y, tankInfo.z);
        Vector3 ang = new Vector3(tankInfo.ex, tankInfo.ey, tankInfo.ez);
        tank.transform.position = pos;
        // The pose is set before Init, which starts the asynchronous skin load that parents the
        // skin at this position.
        tank.transform.eulerAngles = ang;

        //添加相机
        if (tankInfo.playerID == LoginManager.playerID)
        {
            //添加本地跟随相机
            CameraFollow cameraFollow = tankObj.AddComponent<CameraFollow>();
            // Added before Init so that CtrlTank.Init finds it with GetComponent.
            cameraFollow.ToNomalMod(false);
        }

        //初始化
        tank.Init(tankInfo);
        AddTank(tankInfo.playerID, tank);
    }

    //添加坦克
    public static void AddTank(int playerID, BaseTank tank)
    {
        // Indexer assignment replaces an existing tank with the same ID instead of throwing.
        tanks[playerID] = tank;
    }

    //删除坦克
    public static void RemoveTank(int playerID)
    {
        // Removing an unknown ID does nothing, and the GameObject is not destroyed here.
        tanks.Remove(playerID);
    }

    //通过玩家id获取坦克
    public static BaseTank GetTank(int playerID)
    {
        if (tanks.ContainsKey(playerID))
            return tanks[playerID];
        return null;
    }

    //获取所有坦克
    public static Dictionary<int, BaseTank> GetTanks()
    {
        // Returns the live dictionary, so changes made by callers affect the registry.
        return tanks;
    }

    //获取某阵营存活多少人
    public static int GetLiveCountByCamp(int camp)
    {
        int count = 0;
        foreach (BaseTank tank in tanks.Values)
        {
            // Example: a camp holding tanks with hp 50, 0 and -10 counts 1.
            if(tank.camp == camp && !tank.IsDie())
            {
                count++;
            }
        }
        return count;
    }
    
    //获取自己的坦克
    public static BaseTank GetPlayerTank()
    {
        int playerID = LoginManager.playerID;
        return GetTank(playerID);
    }

    public static bool isSingle()
    {
        // Example: with 4 tanks registered, this is true when BattleManager.myHostCount is 3, and
        // BaseTank.SendSync then sends nothing.
        int otherTankCount = tanks.Count -1;
        return BattleManager.myHostCount == otherTankCount;
    }
}
