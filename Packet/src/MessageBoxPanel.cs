/*
 * Shows a modal message box with a title, body text and up to three buttons whose labels are set
 * through properties. When the panel appears, buttons with empty labels are hidden, and the
 * visible ones are centred or spread out, so labels must be set before it appears. A click records
 * which button was pressed in lastClickIdx, closes the panel and runs that button's callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MessageBoxPanel : ModalPanel
{

	#region Properties

	[SerializeField] Text _title;
	public string Title { get { return this._title.text; } set { this._title.text = value; } }
    
	[SerializeField] Text _content;
	public string Content { get { return this._content.text; } set { this._content.text = value; } }
    
	[SerializeField] Text _button0;
	public string Button0 {
		get { return this._button0.text; } 
		set { 
			this._button0.text = value;
		} 
	}
    
	[SerializeField] Text _button1;
	public string Button1 {
		get { return this._button1.text; } 
		set { 
			this._button1.text = value; 
			// Hides the button whenever its label is set to null or empty, which is how
			// OnAppearStart removes button 2 by assigning null.
			this._buttonObj1.gameObject.SetActive(!value.IsNullOrEmpty());
		} 
	}
    
	[SerializeField] Text _button2;
	public string Button2 {
		get { return this._button2.text; } 
		set { 
			this._button2.text = value; 
			this._buttonObj2.gameObject.SetActive(!value.IsNullOrEmpty());
		} 
	}


    public System.Action Button0Callback;
    public System.Action Button1Callback;
    public System.Action Button2Callback;
    /// <summary>
    /// When true, button 0 unwinds the UI stack to a deeper panel instead of closing only this one.
    /// </summary>
    public bool use2DepthDisappearWhenOk = false;

    [NonSerialized] // If this field was serialized, it would NOT be reset with default value ever.
    public int lastClickIdx;

	#endregion
	
	#region Overrides
	
    protected override void OnAppearStart()
    {
        base.OnAppearStart();

        // -1 means no button has been pressed during this appearance.
        lastClickIdx = -1;
        _buttonObj0.gameObject.SetActive(!Button0.IsNullOrEmpty());
        _buttonObj1.gameObject.SetActive(!Button1.IsNullOrEmpty());
        _buttonObj2.gameObject.SetActive(!Button2.IsNullOrEmpty());

        // Example: Button0 "OK" and Button1 "Cancel" put button 0 at x=200 and button 1 at x=-200,
        // both at y=-240, and hide button 2.
        if (!Button0.IsNullOrEmpty())
        {
            if (Button1.IsNullOrEmpty())
            {
                _buttonObj0.GetComponent<RectTransform>().anchoredPosition =
                    new Vector3(0f, -240f, 0f);
                Button2 = null;
            }
            else
            {
                _buttonObj0.GetComponent<RectTransform>().anchoredPosition =
                    new Vector3(200f, -240f, 0f);
                _buttonObj1.GetComponent<RectTransform>().anchoredPosition =
                    new Vector3(-200f, -240f, 0f);
                Button2 = null;
            }
        }
        else if (Button1.IsNullOrEmpty())
        {
            // With both labels empty, button 2 is forced visible so the box always has at least
            // one control, whatever its label holds.
            _buttonObj2.gameObject.SetActive(true);
        }
        else
        {
            _buttonObj1.GetComponent<RectTransform>().anchoredPosition =
                    new Vector3(0f, -240f, 0f);
            Button2 = null;
        }
    }

    public override bool OnHardwareBack(Action action = null)
    {
        // With no button 1 the base back handling runs; otherwise returning true consumes the back
        // press and leaves the box open.
        if (Button1.IsNullOrEmpty())
            return base.OnHardwareBack(action);

        return true;
    }

	#endregion

    #region UI Event Handler
    
    void Start()
    {
	
    }

    void Update()
    {
	
    }

    [SerializeField] Button _buttonObj0;
    public void OnClickButton0()
    {
        lastClickIdx = 0;
        if (use2DepthDisappearWhenOk)
        {
            // Index 2 of the panel stack must exist, so at least three contexts are needed;
            // Button0Callback is not invoked on this path.
            var contexts = UI.GetAllPanelContextsInStack();
            PanelContext mainpanelContext = contexts[2];
            UI.DisappearTo(mainpanelContext);
        }
        else
        {
            UI.Disappear(this, null, true);
            // The callback runs after Disappear is requested, so it can open another panel without
            // this box still on the stack.
            Button0Callback.CallIfNotNull();
        }
    }

    [SerializeField] Button _buttonObj1;
    public void OnClickButton1()
    {
        UI.Disappear(this, null, true);
        lastClickIdx = 1;
        Button1Callback.CallIfNotNull();
    }

    [SerializeField] Button _buttonObj2;
    public void OnClickButton2()
    {
        UI.Disappear(this, null, true);
        lastClickIdx = 2;
        Button2Callback.CallIfNotNull();
    }

    #endregion
}
