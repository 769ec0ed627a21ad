// Stand-in for NGUI's UIPopupList (not NGUI): a click opens it with one row (DropDown/Row0..., a UILabel) per
// item, another closes it; a clicked row becomes the selection, which the list reports as OnSelect to its object.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : MonoBehaviour
{
    public List<string> items = new List<string>();
    public string selection;

    GameObject mDropDown;
    readonly List<UIWidget> mRows = new List<UIWidget>();

    public bool isOpen { get { return mDropDown != null; } }

    // The open list's rows, in item order; none while closed.
    public UIWidget[] getChildren() { return mRows.ToArray(); }

    void Start()
    {
        if (string.IsNullOrEmpty(selection) && items.Count > 0) selection = items[0];
    }

    void OnClick()
    {
        if (isOpen) Close(); else Open();
    }

    void OnDisable() { Close(); }

    void Open()
    {
        mDropDown = new GameObject();
        mDropDown.name = "DropDown";
        mDropDown.transform.parent = transform;
        foreach (string item in items)
        {
            GameObject go = new GameObject();
            go.name = "Row" + mRows.Count;
            go.transform.parent = mDropDown.transform;
            UILabel label = go.AddComponent<UILabel>();
            label.text = item;
            go.AddComponent<Row>().list = this;
            mRows.Add(label);
        }
    }

    void Close()
    {
        if (mDropDown != null) Destroy(mDropDown);
        mDropDown = null;
        mRows.Clear();
    }

    void Choose(string item)
    {
        selection = item;
        Close();
        gameObject.SendMessage("OnSelect", true, SendMessageOptions.DontRequireReceiver);
    }

    public class Row : MonoBehaviour
    {
        public UIPopupList list;

        // A row takes the hover (mouse or pad cursor) as its highlight; nothing is drawn.
        void OnHover(bool isOver) { }
        void OnClick() { if (list != null) list.Choose(GetComponent<UILabel>().text); }
    }
}
