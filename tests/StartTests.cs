using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartShowsLoginThenMainMenuAndEscapeQuits()
    {
        Assert.Contains("LoginInputField", App.Start());
        string menu = App.Do("key Escape");
        Assert.StartsWith("== MainMenu", menu);
        Assert.Contains("ver. 0.4", menu);
        Assert.Contains("©2014-" + System.DateTime.Now.Year, menu);
        Assert.DoesNotContain("Доступна новая версия", menu);
        App.Do("key Escape");
        Assert.True(Engine.QuitRequested);
    }
}
