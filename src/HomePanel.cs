/*
 * Drives the home screen. OnShow looks up each widget under the loaded skin by path, wires the
 * buttons and asks HomeManager for player info. Reflash later spreads a MsgGetInfo reply over the
 * player, tank list and tip areas. The tank list is rebuilt from a hidden TankIcon template into
 * at least five slots, and three dictionaries map slot index to tank id and config id and back.
 * Picking a slot stores the tank id in HomeManager, spawns a rotating 3D model in front of
 * TankCamera and fills the stat box from HomeManager's cached tank data. Every Reflash method
 * returns early while skin is null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
public class HomePanel:BasePanel
{
    Text timeText;
    Text nameText;
    Text idText;
    Text coinText;
    Text scoreText;

    Transform content;
    GameObject tankIcon;
    /// <summary>
    /// Maps slot index to tank id, with -1 for locked slots; it is filled together with the next
    /// two maps in ReflashTankIcon.
    /// </summary>
    Dictionary<int, int> index2tankID = new Dictionary<int, int>();
    /// <summary>
    /// Maps slot index to tank config id, with -1 for locked slots.
    /// </summary>
    Dictionary<int, int> index2cfgID = new Dictionary<int, int>();
    /// <summary>
    /// Maps tank id back to slot index for owned tanks only; it is used to restore the stored
    /// selection after a rebuild.
    /// </summary>
    Dictionary<int, int> tankID2index = new Dictionary<int, int>();

    Text attackText;
    Text maxHpText;
    Text reloadTimeText;
    Text moveSpeedText;
    Text rotateSpeedText;
    Text turretSpeedText;
    Button strengthenBtn; 

    Button btn1;
    Button btn2;
    Button btn3;
    Button btn4;
    Button btn5;
    Button fightBtn;

    GameObject tipBox;
    Text tipText;
    Camera tankCamera;
    /// <summary>
    /// Holder for the current 3D tank; it is replaced on each selection and spun in Update.
    /// </summary>
    GameObject tankObj;
    public HomePanel()
    {
    }
    public override void OnInit(params object[] args)
    {
        Debug.Log("HomePanel OnInit");
        skinPath = "UIPrefab/Home/HomePanel";
        layer = PanelManager.Layer.Panel;
        unloadPrefab = false;
    }
    public override void OnShow(params object[] args)
    {
        timeText = skin.transform.Find("PlayerBox/TimeText").GetComponent<Text>();
        nameText = skin.transform.Find("PlayerBox/NameText").GetComponent<Text>();
        idText = skin.transform.Find("PlayerBox/IDText").GetComponent<Text>();
        coinText = skin.transform.Find("PlayerBox/CoinText").GetComponent<Text>();
        scoreText = skin.transform.Find("PlayerBox/ScoreText").GetComponent<Text>();

        content = skin.transform.Find("PlayerBox/ScrollView/Viewport/Content");
        tankIcon = skin.transform.Find("PlayerBox/ScrollView/Viewport/Content/TankIcon").gameObject;

        attackText = skin.transform.Find("TankBox/AttackText").GetComponent<Text>();
        maxHpText = skin.transform.Find("TankBox/MaxHpText").GetComponent<Text>();
        reloadTimeText = skin.transform.Find("TankBox/ReloadTimeText").GetComponent<Text>();
        moveSpeedText = skin.transform.Find("TankBox/MoveSpeedText").GetComponent<Text>();
        rotateSpeedText = skin.transform.Find("TankBox/RotateSpeedText").GetComponent<Text>();
        turretSpeedText = skin.transform.Find("TankBox/TurretSpeedText").GetComponent<Text>();
        strengthenBtn = skin.transform.Find("TankBox/StrengthenBtn").GetComponent<Button>();


        btn1 = skin.transform.Find("BtnBox/Btn1").GetComponent<Button>();
        btn2 = skin.transform.Find("BtnBox/Btn2").GetComponent<Button>();
        btn3 = skin.transform.Find("BtnBox/Btn3").GetComponent<Button>();
        btn4 = skin.transform.Find("BtnBox/Btn4").GetComponent<Button>();
        btn5 = skin.transform.Find("BtnBox/Btn5").GetComponent<Button>();
        fightBtn = skin.transform.Find("FightBtn").GetComponent<Button>();

        tipBox = skin.transform.Find("TipBox").gameObject;
        tipText = skin.transform.Find("TipBox/TipText").GetComponent<Text>();

        tankCamera = skin.transform.Find("TankCamera").GetComponent<Camera>();

        btn1.onClick.AddListener(OnNotOpenBtnClick);
        btn2.onClick.AddListener(OnNotOpenBtnClick);
        btn3.onClick.AddListener(OnHelpBtnClick);
        btn4.onClick.AddListener(OnNotOpenBtnClick);
        btn5.onClick.AddListener(OnNotOpenBtnClick);

        strengthenBtn.onClick.AddListener(OnStrengthenBtnClick);
        fightBtn.onClick.AddListener(OnFightBtnClick);

        // Asks for player info; the widget fields above are set first so that a later Reflash can
        // fill them.
        HomeManager.ReqMsgGetInfo();

        tipBox.SetActive(false);
        tankIcon.SetActive(false);
        // Moving the template out of Content keeps it out of the children that ReflashTankIcon
        // destroys and that ReflashTankListSelIcon counts.
        tankIcon.transform.SetParent(skin.transform);

    }
    public void OnNotOpenBtnClick()
    {
        AlertManager.Open("功能尚未开放");
    }
    public void OnHelpBtnClick()
    {
        PanelManager.Open<HelpPanel>();
    }
    public void OnStrengthenBtnClick()
    {
        StrengthenManager.Open();
    }
    public void OnFightBtnClick()
    {
        MatchManager.Open();
    }

    /// <summary>
    /// Fills every player area from one info reply: id, story date, coin, name, win and loss
    /// counts, tank list and story tip.
    /// </summary>
    public void Reflash(home.MsgGetInfo msg)
    {
        if (skin==null)
        {
            return;
        }
        Debug.Log("Reflash");
        idText.text = "ID:" + msg.playerID;
        ReflashTime(msg.storyTime);
        ReflashCoin(msg.coin);
        ReflashName(msg.name);
        scoreText.text = string.Format("{0}胜 {1}负", msg.win, msg.lost);
        ReflashTankIcon(msg.tanks);
        ReflashTipBox(msg.storyTime);

    }
    public void ReflashName(string name)
    {
        if (skin==null)
        {
            return;
        }
        nameText.text = name;
    }
    public void ReflashCoin(int coin)
    {
        if (skin==null)
        {
            return;
        }
        coinText.text = coin.ToString();
    }

    public void ReflashTime(long storyTime)
    {
        if (skin==null)
        {
            return;
        }
        // storyTime is a timestamp converted by TimeUtils and shown as year, month and day only.
        DateTime dt = TimeUtils.StampToDateTime(storyTime);
        string date = dt.ToString("yyyy年MM月dd日");
        timeText.text = date;
    }

    /// <summary>
    /// Owned tanks take slots 0 to n-1 in array order, then locked slots fill up to index 4. For
    /// example, 3 tanks give owned slots 0-2 and locked slots 3-4; 6 tanks give six owned slots and
    /// no locked one.
    /// </summary>
    public void ReflashTankIcon(home.TankData[] tankDatas)
    {
        if (skin==null)
        {
            return;
        }
        // All three maps are rebuilt from scratch, since Add would throw on keys left over from
        // the last refresh.
        index2tankID.Clear();
        index2cfgID.Clear();
        tankID2index.Clear();

        int childCount = content.childCount;
        // DestroyImmediate removes the old icons now rather than at frame end. The new icons named
        // 0, 1, ... are then the only children when childCount and Find by name are used later in
        // this same call.
        for (int i = childCount-1; i >=0; i--)
        {
            GameObject go = content.GetChild(i).gameObject;
            GameObject.DestroyImmediate(go);
        }

        // An info reply may carry no tank array; then every slot is locked.
        int n = tankDatas == null ? 0 : tankDatas.Length;
        for (int i = 0; i < n; i++)
        {
            home.TankData td = tankDatas[i];
            index2tankID.Add(i, td.id);
            index2cfgID.Add(i, td.cfgid);
            // Tank ids must be unique within the array, as Add throws on a repeated key.
            tankID2index.Add(td.id, i);

            GenerateTankIcon(i, td.cfgid);
        }

        for (int i = n; i <= 4; i++)
        {
            index2tankID.Add(i, -1);
            index2cfgID.Add(i, -1);
            GenerateTankIcon(i, -1);

        }

        // With no stored tank id (<= 0) and at least one tank, slot 0 is chosen; otherwise a
        // stored id that is still owned is reselected. For example, stored id 42 sitting at slot 2
        // selects slot 2; an id no longer owned leaves nothing selected.
        int selectId = HomeManager.GetSelectTankId();
        if (selectId<=0&&n>0)
        {
            OnSelectTank(0);
        }
        else if(tankID2index.ContainsKey(selectId))
        {
            int index = tankID2index[selectId];
            OnSelectTank(index);
        }

    }

    /// <summary>
    /// A cfgid of 0 or less marks a locked slot and loads the lock sprite instead of the tank icon.
    /// </summary>
    void GenerateTankIcon(int index, int cfgid)
    {
        if (skin==null)
        {
            return;
        }
        GameObject go = GameObject.Instantiate(tankIcon);
        // The object name is the slot index, which ReflashTankListSelIcon uses to Find each slot.
        go.name = index.ToString();
        go.transform.SetParent(content);
        go.SetActive(true);
        // SetParent keeps the world scale by default, so the local scale is reset to one under
        // Content.
        go.transform.localScale = Vector3.one;

        Transform tagTr = go.transform;
        Image bgImage = go.GetComponent<Image>();
        Image selImage = tagTr.Find("SelImage").GetComponent<Image>();
        Button btn = tagTr.Find("Btn").GetComponent<Button>();

        // Alpha 0 hides the selection frame; ReflashTankListSelIcon toggles it later.
        selImage.color = new Color(selImage.color.r, selImage.color.g, selImage.color.b, 0);

        string path = string.Empty;
        if (cfgid>0)
        {
            path = Global.tankHomeIconPath+cfgid;
        }
        else
        {
            path = Global.tankHomeLockIcon;
        }
        // The background sprite is assigned only when ResManager invokes this callback; go is
        // passed along with the request.
        ResManager.LoadSprite(path, go, (Sprite sprite, string path) => {
            bgImage.sprite = sprite;
        });

        // The slot index is stored in the button's name and parsed back on click, so each handler
        // selects its own slot.
        btn.name = index.ToString();
        btn.onClick.AddListener(()=>{
            Debug.Log("TankList Click "+btn.name);
            OnSelectTank(int.Parse(btn.name));
        });
    }

    /// <summary>
    /// Locked slots carry tank id -1 and are ignored. An owned slot becomes the stored selection,
    /// then shows its model, moves the highlight and fills the stat box. The highlight comes after
    /// SetSelectTankId because ReflashTankListSelIcon reads the id just stored.
    /// </summary>
    void OnSelectTank(int index)
    {
        if (skin==null)
        {
            return;
        }
        int tankID = index2tankID[index];
        int cfgID = index2cfgID[index];
        if (tankID>0)
        {
            HomeManager.SetSelectTankId(tankID);
            Show3DTank(cfgID);


            ReflashTankListSelIcon();
            // ReflashTankBox logs and returns if this lookup gives null.
            home.TankData td = HomeManager.GetTankCacheData(tankID);
            ReflashTankBox(td);
        }
    }
    /// <summary>
    /// Replaces the shown model with a new holder placed 1 unit down and 11 along world Z from
    /// TankCamera. It takes the camera's rotation, then turns 90 degrees about Y and -30 about Z.
    /// </summary>
    public void Show3DTank(int cfgID)
    {
        if (tankObj!=null)
        {
            GameObject.Destroy(tankObj);
        }
        Debug.Log("Show3DTank "+ cfgID);
        tankObj = new GameObject("ShowingTank");
        // The offset is added in world space, not along the camera's own axes.
        tankObj.transform.position = tankCamera.transform.position + new Vector3(0,-1,11);
        tankObj.transform.rotation = tankCamera.transform.rotation;
        tankObj.transform.Rotate(0, 90, -30);

        // cfgID is set right after AddComponent; ShowTank reads it in Start, which Unity runs
        // later, so the value is in place before loading begins.
        ShowTank show = tankObj.AddComponent<ShowTank>();
        show.cfgID = cfgID;
    }
    public void Update()
    {
        if (tankObj!=null)
        {
            tankObj.transform.Rotate(0,Time.deltaTime*2f , 0);
        }
    }

    /// <summary>
    /// Sets the frame alpha to 1 on the slot whose tank id equals the stored selection and to 0 on
    /// the rest; locked slots (-1) never match because selId must be positive.
    /// </summary>
    public void ReflashTankListSelIcon()
    {
        if (skin==null)
        {
            return;
        }
        // content.childCount matches the map size because ReflashTankIcon destroyed the old icons
        // immediately and the template was moved out of Content.
        int n = content.childCount;
        int selId = HomeManager.GetSelectTankId();
        for (int i = 0; i < n; i++)
        {
            int tankId = index2tankID[i];
            Transform childTr = content.Find(i.ToString());
            Image selImage = childTr.Find("SelImage").GetComponent<Image>();
            if (selId>0&& selId==tankId)
            {
                selImage.color = new Color(selImage.color.r, selImage.color.g, selImage.color.b, 1);
            }
            else
            {
                selImage.color = new Color(selImage.color.r, selImage.color.g, selImage.color.b, 0);
            }
        }
    }

    public void ReflashTankBox(home.TankData td)
    {
        if (skin==null)
        {
            return;
        }
        if (td == null)
        {
            Debug.LogError("RefalshTankBox fail, because td is null");
            return;
        }
        attackText.text = td.attack.ToString();
        maxHpText.text = td.maxHp.ToString();
        // reloadTime and moveSpeed are in thousandths: 1500 shows as 1.50 seconds and 2500 as 2.5
        // metres per second; the turn speeds are shown as given, in degrees per second.
        reloadTimeText.text = (td.reloadTime/1000f).ToString("F2")+"秒";
        moveSpeedText.text = (td.moveSpeed/1000f).ToString("F1")+"米/秒";
        rotateSpeedText.text = td.rotateSpeed.ToString()+"°/秒";
        turretSpeedText.text = td.turretSpeed.ToString()+"°/秒";
    }
    /// <summary>
    /// The tip box starts hidden and shows only when the highest story reached for this storyTime
    /// has a non-empty nextTip; a maxID of 0 or less leaves it hidden.
    /// </summary>
    public void ReflashTipBox(long storyTime)
    {
        if (skin==null)
        {
            return;
        }
        tipText.text = string.Empty;
        tipBox.SetActive(false);
        int maxID = StoryManager.GetMaxIDByStoryTime(storyTime);
        if (maxID>0)
        {
            config.Story cStory = CfgManager.Get<config.Story>(maxID);
            tipText.text = cStory.nextTip;
            if (cStory.nextTip==string.Empty)
            {
                tipBox.SetActive(false);
            }
            else
            {
                tipBox.SetActive(true);
            }
        }
    }
}
