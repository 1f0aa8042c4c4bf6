// Stand-in for the game's code (assembly UpdateScripts), which is not this project's: GameRoot.Init() is where
// the start-up code hands over. It reaches the start screen only through SendMessage, as the game does, and
// ends with an alert whose OK quits.
using System;
using System.Collections;
using UnityEngine;

public class GameRoot : MonoBehaviour
{
    public static void Init()
    {
        Debug.Log("GameRoot.Init: 游戏代码已启动");
        new GameObject("GameRoot").AddComponent<GameRoot>();
    }

    // the start screen's UIEventListener.VoidDelegate, which this assembly does not reference
    static object Handler(Action<GameObject> action)
    {
        return Delegate.CreateDelegate(Type.GetType("UIEventListener+VoidDelegate, Assembly-CSharp"), action, "Invoke");
    }

    IEnumerator Start()
    {
        GameObject ui = GameObject.Find("StartUI");
        ui.SendMessage("HideAlart");
        ui.SendMessage("_SetTips", new object[] { "正在进入游戏" });
        yield return null;
        ui.SendMessage("_StartProgress", new object[] { 0.85f, "正在加载游戏资源" });
        for (int i = 1; i < 4; i++)
        {
            yield return new WaitForSeconds(0.2f);
            ui.SendMessage("_SetSubProgress", new object[] { i / 4f, "正在加载游戏资源" });
        }
        yield return new WaitForSeconds(0.2f);
        ui.SendMessage("_EndProgress", new object[] { "游戏资源加载完成" });
        string answer = null;
        ui.SendMessage("_ShowAlart", new object[] { "是否进入游戏？", Handler(go => answer = "已进入游戏"), Handler(go => answer = "已取消进入游戏") });
        while (answer == null)
        {
            yield return null;
        }
        ui.SendMessage("_ShowAlart2", new object[] { answer, Handler(go => Application.Quit()) });
    }
}
