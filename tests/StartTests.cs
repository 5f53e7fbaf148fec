/*
 * Boots the game and checks that the first screen shows a zero balance, four map buttons with
 * name, best and cost lines, and that escape sets Host.quit.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void GameStartsOnTheMapScreenWithFourMapsAndTheBalance()
	{
		Play.Boot();
		string screen = Play.Show();
		Assert.StartsWith("scene SelectMapScene\ntext Balance: 0\n", screen);
		for (int i = 0; i < 4; i++) Assert.Contains("button button " + i + "\ntext MapName: ", screen);
		Assert.Contains("text Best: Best: 0m", screen);
		Assert.Contains("text Best: Cost: ", screen);
		Play.Do("key escape");
		Assert.True(Host.quit);
	}
}
