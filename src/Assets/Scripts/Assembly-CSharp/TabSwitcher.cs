/*
 * Tab groups in which one TabSwitcher acts as the parent and each tab button carries a child
 * TabSwitcher. Each child registers itself in the parent's tabs list on Awake and removes itself
 * on destroy. Clicking a tab deselects the others and selects itself, and SelectTab does the same
 * by index. A selected tab is shown by forcing its button animator into "Disabled" and remapping
 * the normal and highlighted triggers so hovering keeps that look.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TabSwitcher : MonoBehaviour
{
    /// <summary>
    /// Set only on tab buttons. On the parent it stays null, so the parent registers nothing.
    /// </summary>
    public MonoBehaviour parentTabSwitcher;

    [HideInInspector]
    public int selectedTab = 0;
    [HideInInspector]
    public List<TabSwitcher> tabs = new List<TabSwitcher>();
    /// <summary>
    /// When not -1, SelectTab matches this id instead of the tab's position in the list.
    /// </summary>
    [HideInInspector]
    public int customTabId = -1;

    private void Awake()
    {
        if (parentTabSwitcher != null)
        {
            var thisButton = GetComponent<Button>();
            var parent = parentTabSwitcher as TabSwitcher;
            parent.tabs.Add(this);
            thisButton.onClick.AddListener( () => {
                parentTabSwitcher.GetComponent<TabSwitcher>().DeselectAllTabsExcept(thisButton);
                SelectThisTab();
            });
        }
    }

    void OnDestroy()
    {
        if (parentTabSwitcher != null)
        {
            var parent = parentTabSwitcher as TabSwitcher;
            // Removal keeps the parent from calling into destroyed tabs.
            parent.tabs.Remove(this);
        }
    }

    /// <summary>
    /// For tabs [A (-1), B (5)], SelectTab(0) selects A and deselects B, while SelectTab(5) selects
    /// B and deselects A.
    /// </summary>
    public void SelectTab( int tabIndex )
    {
        for (var i = 0; i < tabs.Count; i++)
        {
            if (tabs[i].customTabId == -1)
            {
                if (i == tabIndex)
                {
                    tabs[i].GetComponent<TabSwitcher>().SelectThisTab();
                }
                else
                {
                    tabs[i].GetComponent<TabSwitcher>().DeselectThisTab();
                }
            }
            else
            {
                if (tabs[i].customTabId == tabIndex)
                {
                    tabs[i].GetComponent<TabSwitcher>().SelectThisTab();
                }
                else
                {
                    tabs[i].GetComponent<TabSwitcher>().DeselectThisTab();
                }
            }
        }
    }

    public void SelectThisTab()
    {
        var button = GetComponent<Button>();
        button.animator.ResetTrigger("Normal");
        button.animator.SetTrigger("Disabled");
        // Remapping the triggers stops the Button's own transitions from returning the tab to
        // Normal on hover or release.
        button.animationTriggers.normalTrigger = "Disabled";
        button.animationTriggers.highlightedTrigger = "Disabled";
        // The cross-fade duration comes from the animator's "TransitionTime" parameter.
        button.animator.CrossFade("Disabled", button.animator.GetFloat("TransitionTime"));
    }

    public void DeselectAllTabsExcept(Button button)
    {
        for (var i = 0; i < tabs.Count; i++)
        {
            if (tabs[i] != button)
            {
                tabs[i].GetComponent<TabSwitcher>().DeselectThisTab();
            }
        }
    }

    public void DeselectThisTab()
    {
        var button = GetComponent<Button>();
        button.animator.ResetTrigger("Disabled");
        button.animator.SetTrigger("Normal");
        button.animationTriggers.normalTrigger = "Normal";
        button.animationTriggers.highlightedTrigger = "Normal";
    }
}
