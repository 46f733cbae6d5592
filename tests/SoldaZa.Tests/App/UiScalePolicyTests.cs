using SoldaZa.App;
using SoldaZa.Presentation;

namespace SoldaZa.Tests.App;

public class UiScalePolicyTests
{
    [Fact]
    public void ScaleFollowsTheWorkAreaWithinItsBounds()
    {
        // 1920×1040 DIPs hold the 1280×800 design 1.3 times: capped at 1.25, normal density.
        var large = UiScalePolicy.Decide(new UiScaleInput(1920, 1040, 1));
        Assert.Equal((1.25, UiDensity.Normal), (large.Scale, large.Density));
        // 1280×680 at 150 % DPI: 0.85 fits, below 1 so compact.
        var laptop = UiScalePolicy.Decide(new UiScaleInput(1280, 680, 1.5));
        Assert.Equal((0.85, UiDensity.Compact), (laptop.Scale, laptop.Density));
        // At 100 % DPI the scale stays at 0.9 so text keeps its physical size.
        Assert.Equal(0.9, UiScalePolicy.Decide(new UiScaleInput(1024, 600, 1)).Scale);
        // An unknown work area keeps scale 1.
        Assert.Equal(1, UiScalePolicy.Decide(new UiScaleInput(double.NaN, 0, 1)).Scale);
    }

    [Fact]
    public void NavFollowsWidthUnlessTheUserChose()
    {
        var work = new UiScaleInput(1600, 900, 1);
        Assert.True(UiScalePolicy.Decide(work with { WindowWidth = 1300 }).NavExpanded);
        Assert.False(UiScalePolicy.Decide(work with { WindowWidth = 1000 }).NavExpanded);
        Assert.True(UiScalePolicy.Decide(work with { WindowWidth = 1000, NavPreference = true }).NavExpanded);
        var collapsed = UiScalePolicy.Decide(work with { NavPreference = false });
        Assert.Equal(UiScalePolicy.MinContentWidth + UiScalePolicy.NavCollapsedWidth, collapsed.MinWidth);
    }

    [Fact]
    public void SizesFitTheWorkArea()
    {
        var input = new UiScaleInput(1000, 700, 1);
        var decision = UiScalePolicy.Decide(input);
        var (width, height) = UiScalePolicy.StartupSize(decision, input);
        Assert.True(width <= 900 && height <= 630);
        // The minimum yields to a work area smaller than it.
        Assert.Equal((800d, 600d), UiScalePolicy.FitSize(1250, 875, 980, 560, 800, 600));
        Assert.Equal((980d, 560d), UiScalePolicy.FitSize(500, 300, 980, 560, 1920, 1080));
    }
}
