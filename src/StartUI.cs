/*
 * Runs the startup screen: logo icons fade in for a second, then the icons are hidden while every
 * texture and sprite in the scene fades in over half a second, and a spinner turns each frame
 * beside the tip text. Loading code drives a two-level progress display through StartProgress,
 * SetSubProgress and EndProgress, mapping each phase's 0–1 sub value onto a weighted slice of the
 * main bar, and shows one- or two-button alerts. The instance field is set in Awake, and the
 * underscore methods wrap the public calls for object-array arguments.
 */
using UnityEngine;
using System.Collections.Generic;

public class StartUI : MonoBehaviour
{
    public static StartUI instance;

    public GameObject info;

    public UITexture companyIcon;

    public UITexture partnerIcon;

    public GameObject load;

    public UITexture gameLogo;

    public UISlider mainProgress;

    public UISprite mainLightSpot;

    public UISlider subProgress;

    public UISprite subLightSpot;

    public UILabel mTips;

    public UILabel mMainProgress;

    public UILabel mSubProgress;

    public GameObject mAlart;

    public UILabel mAlartTitle;

    public UILabel mAlartTips;

    public UIButton mAlartOK;

    public UILabel mAlartOkLabel;

    public UIButton mAlartCancel;

    public UILabel mAlartCancelLabel;

    public UISprite mLoadingAnim;

    /// <summary>
    /// Main-bar value at the start of the current phase; SetSubProgress adds mProgressWeight times
    /// the sub value to it.
    /// </summary>
    private float mCurrMainProgress = 0f;

    /// <summary>
    /// Share of the main bar the current phase fills: with a base of 0 and weight 0.05, a sub value
    /// of 0.5 puts the main bar at 0.025.
    /// </summary>
    private float mProgressWeight = 0;

    /// <summary>
    /// Widgets captured when the icons are hidden; the load fade walks this snapshot, so widgets
    /// created later are not faded.
    /// </summary>
    private List<UIWidget> mSource = new List<UIWidget>();

    void Awake()
    {
        instance = this;

        mainProgress.value = 0;
        subProgress.value = 0;
    }

    void Start()
    {
        info.SetActive(true);
        load.SetActive(false);

        mTips.text = string.Empty;
        mMainProgress.text = string.Empty;
        mSubProgress.text = string.Empty;

        partnerIcon.gameObject.SetActive(false);
        companyIcon.alpha = 0f;
        partnerIcon.alpha = 0f;

        mainLightSpot.gameObject.SetActive(false);
        subLightSpot.gameObject.SetActive(false);

        // Fades both icons from 0 to 1 over one second, ending on exactly 1 through the completion
        // parameter; the callback at one second then switches to the load view.
        iTween.ValueTo(this.gameObject, iTween.Hash("from", 0f, "to", 1f, "easeType", iTween.EaseType.linear, "time", 1, "onupdate", "OnUpdateIconAlpha", "onComplete", "OnUpdateIconAlpha", "onCompleteParams", 1f));
        iTween.CallBackLater(this.gameObject, iTween.Hash("time", 1, "onComplete", "OnHideIcon"));
    }

    void OnDestroy()
    {
        Resources.UnloadAsset(companyIcon.mainTexture);
        Resources.UnloadAsset(partnerIcon.mainTexture);
    }

    void Update()
    {
        // Turns the spinner 2 degrees per frame, a full turn every 180 frames, about 7.2 seconds
        // at 25 fps.
        mLoadingAnim.transform.rotation = Quaternion.Euler(0f, 0f, Time.frameCount * 2 % 360);
    }

	/// <summary>
	/// Places the spinner at the tip label's position and, when there is tip text, moves it left by
	/// half the label width, half the spinner width and 10 more: widths 200 and 40 give a shift of
	/// 130.
	/// </summary>
	void  AdjustAnimPos()
	{
		Vector3 pos = mTips.transform.localPosition;
	
		if(!string.IsNullOrEmpty(mTips.text))
			pos.x -= mTips.width/2 + mLoadingAnim.width/2 + 10;
		
		mLoadingAnim.transform.localPosition = pos;
	}

    void OnUpdateIconAlpha(float value)
    {
        companyIcon.alpha = value;
        partnerIcon.alpha = value;
    }

    void OnHideIcon()
    {
        companyIcon.gameObject.SetActive(false);
        partnerIcon.gameObject.SetActive(false);

        load.SetActive(true);

        // FindObjectsOfType returns active objects anywhere in the scene, not only under load, so
        // every one except the two icons starts fully transparent.
        mSource = GetSource();
        foreach (UIWidget w in mSource)
        {
            if (w == companyIcon || w == partnerIcon)
            {
                continue;
            }
            w.alpha = 0f;
        }

        // The icons fade out while the captured widgets fade in, both over half a second.
        iTween.ValueTo(this.gameObject, iTween.Hash("from", 1f, "to", 0f, "easeType", iTween.EaseType.linear, "time", 0.5f, "onupdate", "OnUpdateIconAlpha", "onComplete", "OnUpdateIconAlpha", "onCompleteParams", 0f));
        iTween.ValueTo(this.gameObject, iTween.Hash("from", 0f, "to", 1f, "easeType", iTween.EaseType.linear, "time", 0.5f, "onupdate", "OnUpdateLoadAlpha", "onComplete", "OnUpdateLoadAlpha", "onCompleteParams", 1f));
    }

    List<UIWidget> GetSource()
    {
        List<UIWidget> widgets = new List<UIWidget>();
        var textures = FindObjectsOfType<UITexture>();
        var sprites = FindObjectsOfType<UISprite>();
        widgets.AddRange(textures);
        widgets.AddRange(sprites);
        return widgets;
    }

    void OnUpdateLoadAlpha(float value)
    {
        foreach (UIWidget w in mSource)
        {
            if (w == companyIcon || w == partnerIcon)
            {
                continue;
            }
            w.alpha = value;
        }
    }

    public void StartProgress(float weight, string tips)
    {
        // The bar's current value becomes this phase's base, so phases stack: the config phase
        // ends at 0.05 and the code phase starts there.
        mCurrMainProgress = mainProgress.value;
        mProgressWeight = weight;
        SetSubProgress(0f, tips);
    }

    public void _StartProgress(object[] p)
    {
        // These wrappers return silently unless the array has exactly the expected count and
        // runtime types; a boxed double or int in place of the float fails the check.
        if (p == null || p.Length != 2 || !(p[0] is float) || !(p[1] is string))
        {
            return;
        }

        StartProgress((float)p[0], (string)p[1]);
    }

    public void EndProgress(string tips)
    {
        SetSubProgress(1f, tips);
    }

    public void _EndProgress(object[] p)
    {
        if (p == null || p.Length != 1 || !(p[0] is string))
        {
            return;
        }

        EndProgress((string)p[0]);
    }

    public void SetSubProgress(float sProgress, string progressTips)
    {
        float mProgress = mCurrMainProgress + mProgressWeight * sProgress;

        mTips.text = progressTips;
        // Percent labels truncate toward zero: a main value of 0.025 shows as 2%.
        mMainProgress.text = string.Format("{0}%", (int)(100f * mProgress));
        mSubProgress.text = string.Format("{0}%", (int)(100f * sProgress));

        mainProgress.value = mProgress;
        subProgress.value = sProgress;

        // Each light spot shows while its value is strictly between 0 and 1 and hides at 1 or
        // above; a value of 0 or below leaves it as it was.
        if (mProgress > 0f)
        {
            mainLightSpot.gameObject.SetActive(true);
            if (mProgress >= 1f)
            {
                mainLightSpot.gameObject.SetActive(false);
            }
        }
        if (sProgress > 0f)
        {
            subLightSpot.gameObject.SetActive(true);
            if (sProgress >= 1f)
            {
                subLightSpot.gameObject.SetActive(false);
            }
        }

        AdjustAnimPos();
    }

    public void _SetSubProgress(object[] p)
    {
        if (p == null || p.Length != 2 || !(p[0] is float) || !(p[1] is string))
        {
            return;
        }

        SetSubProgress((float)p[0], (string)p[1]);
    }

    public void SetTips(string progressTips)
    {
        mTips.text = progressTips;
        
        AdjustAnimPos();
    }

    public void _SetTips(object p)
    {
        // Unlike the other wrappers this takes a single object, which must be an object array
        // holding one string.
        object[] p2 = p as object[];
        if (p2 == null || p2.Length != 1 || !(p2[0] is string))
        {
            return;
        }

        SetTips((string)p2[0]);
    }

    /// <summary>
    /// Two-button form: OK moves to x = -96 and cancel is shown. Assigning onClick replaces any
    /// handler from an earlier alert, and each handler hides the alert before calling its optional
    /// callback.
    /// </summary>
    public void ShowAlart(string tip, UIEventListener.VoidDelegate ok, UIEventListener.VoidDelegate cancel)
    {
        mAlart.SetActive(true);

        mAlartTitle.text = InternalLang.Start_3;
        mAlartTips.text = tip;

        mAlartOK.transform.localPosition = new Vector3(-96, mAlartOK.transform.localPosition.y, mAlartOK.transform.localPosition.z);
        mAlartOkLabel.text = InternalLang.Start_6;
        mAlartCancel.gameObject.SetActive(true);
        mAlartCancelLabel.text = InternalLang.Start_7;

        UIEventListener.Get(mAlartOK.gameObject).onClick = (ob) =>
        {
            mAlart.SetActive(false);
            if (ok != null)
            {
                ok(mAlartOK.gameObject);
            }
        };
        UIEventListener.Get(mAlartCancel.gameObject).onClick = (ob) =>
        {
            mAlart.SetActive(false);
            if (cancel != null)
            {
                cancel(mAlartCancel.gameObject);
            }
        };
    }

    /// <summary>
    /// One-button form: OK is centred at x = 0 and cancel is hidden, while cancel's handler from an
    /// earlier two-button alert stays assigned.
    /// </summary>
    public void ShowAlart(string tip, UIEventListener.VoidDelegate ok)
    {
        mAlart.SetActive(true);

        mAlartTitle.text = InternalLang.Start_3;
        mAlartTips.text = tip;

        mAlartOK.transform.localPosition = new Vector3(0, mAlartOK.transform.localPosition.y, mAlartOK.transform.localPosition.z);
        mAlartOkLabel.text = InternalLang.Start_6;
        mAlartCancel.gameObject.SetActive(false);

        UIEventListener.Get(mAlartOK.gameObject).onClick = (ob) =>
        {
            mAlart.SetActive(false);
            if (ok != null)
            {
                ok(mAlartOK.gameObject);
            }
        };
    }

    public void _ShowAlart(object[] p)
    {
        if (p == null || p.Length != 3 || !(p[0] is string) || !(p[1] is UIEventListener.VoidDelegate) || !(p[2] is UIEventListener.VoidDelegate))
        {
            return;
        }

        ShowAlart((string)p[0], (UIEventListener.VoidDelegate)p[1], (UIEventListener.VoidDelegate)p[2]);
    }

    public void _ShowAlart2(object[] p)
    {
        if (p == null || p.Length != 2 || !(p[0] is string) || !(p[1] is UIEventListener.VoidDelegate))
        {
            return;
        }

        ShowAlart((string)p[0], (UIEventListener.VoidDelegate)p[1]);
    }

    public void HideAlart()
    {
        mAlart.SetActive(false);
    }
}
