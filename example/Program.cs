// The engine's part of the start and no more: builds the start scene's objects, runs frames until
// Application.Quit(), prints the start screen's texts when they change, and shows its alert, reading
// ok or cancel from the console. End of input closes the program, as closing the window would.
using System;
using System.Reflection;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        StartUI ui = new GameObject("StartUI").AddComponent<StartUI>();
        foreach (FieldInfo field in typeof(StartUI).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            GameObject go = new GameObject(field.Name);
            field.SetValue(ui, field.FieldType == typeof(GameObject) ? go : (object)go.AddComponent(field.FieldType));
        }
        ui.mAlart.SetActive(false);
        new GameObject("Main").AddComponent<Main>();

        string shown = string.Empty;
        Engine.Run(() =>
        {
            string texts = string.Format("{0,4} {1,4}  {2}", ui.mMainProgress.text, ui.mSubProgress.text, ui.mTips.text);
            if (!string.IsNullOrEmpty(ui.mTips.text) && texts != shown)
            {
                shown = texts;
                Console.WriteLine(texts);
            }
            if (!ui.mAlart.activeSelf)
            {
                return;
            }
            bool cancel = ui.mAlartCancel.gameObject.activeSelf;
            Console.WriteLine("【{0}】{1}", ui.mAlartTitle.text, ui.mAlartTips.text);
            Console.WriteLine(cancel ? "[ok] {0}  [cancel] {1}" : "[ok] {0}", ui.mAlartOkLabel.text, ui.mAlartCancelLabel.text);
            for (;;)
            {
                string answer = Console.ReadLine();
                if (answer == null)
                {
                    Application.Quit();
                    return;
                }
                answer = answer.Trim();
                if (answer == "ok" || (cancel && answer == "cancel"))
                {
                    (answer == "ok" ? ui.mAlartOK.gameObject : ui.mAlartCancel.gameObject).SendMessage("OnClick");
                    return;
                }
            }
        });
    }
}
