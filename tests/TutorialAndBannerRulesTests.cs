using Xunit;

/// <summary>
/// Rules the tutorial and the interstitial banners rest on: a tutorial stage is known by its location and sector,
/// a banner's show record by its ID.
/// </summary>
public class TutorialAndBannerRulesTests
{
    [Fact]
    public void TutorialStageIsKnownByLocationAndSector()
    {
        TutorialSave stage = new TutorialSave("Map", "Level1");

        Assert.Equal(stage, stage.Clone());
        Assert.NotEqual(stage, new TutorialSave("Map", "Level2"));
        Assert.NotEqual(stage, new TutorialSave("Game", "Level1"));
    }

    [Fact]
    public void BannerRecordIsFoundByIdAndUnknownBannerHasNone()
    {
        InterstitialData data = new InterstitialData();
        data.ShownBanners.Add(new InterstitialData.Banner { ID = "a", ShowCount = 1 });
        data.ShownBanners.Add(new InterstitialData.Banner { ID = "b", ShowCount = 2 });

        Assert.Equal(2, data.GetBanner("b").ShowCount);
        Assert.Null(data.GetBanner("c"));
    }
}
