/*
 * Checks that HideAdButtons, given the root, deactivates MoreGames and the nested TermsButton,
 * while PlayButton, Panel and the root stay active.
 */
using UnityEngine;
using Xunit;

public class WrapperTests
{
    [Fact]
    public void HideAdButtonsHidesThemAnywhereInTheTree()
    {
        Engine.Reset();
        var root = new GameObject("Menu");
        var panel = new GameObject("Panel");
        panel.transform.SetParent(root.transform);
        var moreGames = new GameObject("MoreGames");
        moreGames.transform.SetParent(root.transform);
        // TermsButton sits two levels below the root, under Panel, so the call must reach beyond
        // the root's direct children.
        var terms = new GameObject("TermsButton");
        terms.transform.SetParent(panel.transform);
        var play = new GameObject("PlayButton");
        play.transform.SetParent(panel.transform);

        Extra.Wrapper.HideAdButtons(root);

        Assert.False(moreGames.activeSelf);
        Assert.False(terms.activeSelf);
        Assert.True(play.activeSelf);
        // Panel staying active shows that hiding a nested object leaves its parent alone.
        Assert.True(panel.activeSelf);
        Assert.True(root.activeSelf);
    }
}
