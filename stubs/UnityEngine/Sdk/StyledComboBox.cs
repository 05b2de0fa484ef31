// Stand-in for the StyledComboBox UI asset: a drop-down list. Each item is a child button named
// after its text; a click on it selects the item.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StyledItem : MonoBehaviour
{
    public string text { get; internal set; }
}

public class StyledComboBox : MonoBehaviour
{
    readonly List<StyledItem> _items = new List<StyledItem>();
    int _selectedIndex = -1;

    public Action<StyledItem> OnSelectionChanged;

    public int SelectedIndex
    {
        get { return _selectedIndex; }
        set
        {
            if (value < 0 || value >= _items.Count || value == _selectedIndex) return;
            _selectedIndex = value;
            if (OnSelectionChanged != null) OnSelectionChanged(_items[value]);
        }
    }

    public StyledItem SelectedItem { get { return _selectedIndex < 0 ? null : _items[_selectedIndex]; } }

    public void AddItems(params object[] items)
    {
        foreach (object item in items)
        {
            GameObject go = new GameObject(item.ToString());
            go.transform.SetParent(transform, false);
            StyledItem styled = go.AddComponent<StyledItem>();
            styled.text = item.ToString();
            int index = _items.Count;
            go.AddComponent<Button>().onClick.AddListener(() => SelectedIndex = index);
            go.AddComponent<Text>().text = styled.text;
            _items.Add(styled);
        }
    }

    public void ClearItems()
    {
        foreach (StyledItem item in _items) Destroy(item.gameObject);
        _items.Clear();
        _selectedIndex = -1;
    }
}
