/*
 * Drives the whole game end to end under xUnit: each test boots it through GameRun, feeds it text
 * commands (frame waits, key presses, numbered player actions, typed text and chat lines), then
 * checks the log, the lines a Do call returns and live game objects. The two tests that save a net
 * point Engine.dataPath at a fresh temp folder and put the old path back in finally. Type spaces
 * action names as player 0 commands, so a test can vary only their timing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using lemon;
using UnityEngine;
using flatHeroes;
using Xunit;

public class AITests
{
	static readonly string[] Konami = { "DPad Up", "DPad Up", "DPad Down", "DPad Down", "DPad Left", "DPad Right", "DPad Left", "DPad Right", "B", "A" };

	/// <summary>
	/// Each action goes to player 0 and is followed by framesBetween frames of waiting, so the ten
	/// Konami actions take about 20 frames at the default and about 400 at 40.
	/// </summary>
	static void Type(IEnumerable<string> actions, int framesBetween = 2)
	{
		foreach (string a in actions) GameRun.Do("0 " + a, "wait " + framesBetween);
	}

	/// <summary>
	/// A fresh folder holds no netCUAC, so the first run logs the failed load, trains for 4000
	/// frames and saves. Each output must then be within 0.3 of its target, so input (0, 1) must
	/// give 0.7 to 1.3, and a second boot must log loading the net.
	/// </summary>
	[Fact]
	public void NeuralNetTestTrainsItsNetAndTheNextRunLoadsIt()
	{
		string saved = Engine.dataPath;
		// The folder is Guid-named, so no net from an earlier run can be found, and Resources/ai
		// exists before anything is saved.
		Engine.dataPath = Path.Combine(Path.GetTempPath(), "game-tests-data-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(Engine.dataPath, "Resources", "ai"));
		try
		{
			GameRun.Boot();
			Engine.LoadScene("NeuralNetTest");
			GameRun.Do("wait 4000");
			Engine.Quit();
			Assert.Contains("Error: Failed to load net: netCUAC", GameRun.log);
			Assert.Contains("Saved net: netCUAC", GameRun.log);

			NeuralNet net = SaveLoadNeuralNet.LoadNet("netCUAC");
			float[][] inputs = { new[] { 0f, 1f }, new[] { 1f, 1f }, new[] { -1f, -1f } };
			float[] targets = { 1f, -1f, 0.5f };
			for (int i = 0; i < inputs.Length; i++)
			{
				net.FeedForward(inputs[i]);
				net.GetResults(out List<float> results);
				Assert.InRange(results[0], targets[i] - 0.3f, targets[i] + 0.3f);
			}

			GameRun.Boot();
			Engine.LoadScene("NeuralNetTest");
			GameRun.Do("wait 1");
			Assert.Contains("Loaded net: netCUAC", GameRun.log);
			Assert.Empty(GameRun.Exceptions());
		}
		finally
		{
			Engine.dataPath = saved;
		}
	}

	[Fact]
	public void KonamiCodeOnTheMenuCountsOnlyTheWholeSequenceInTime()
	{
		GameRun.Boot();
		Assert.True(GameRun.WaitFor("Game: state Menu"));

		// B inserted at index 4, after the two Downs, breaks the order, and the right order sent
		// 40 frames apart is too slow; neither counts, so only the 2-frame run is counted and the
		// count is 1.
		List<string> wrong = new List<string>(Konami);
		wrong.Insert(4, "B");
		Type(wrong);
		Type(Konami, 40);
		Assert.False(KonamiCode.Get().HasBeenIntroduced());

		Type(Konami);
		Assert.Contains("KONAMI CHAPA", GameRun.log);
		Assert.Equal(1, KonamiCode.Get().numTimesIntroduced);
	}

	[Fact]
	public void DebugToolsKeysWorkInADevelopmentBuildOnly()
	{
		// Booted with "Menu", the first Tab sets timeScale to 0.25 and a second Tab sets it back
		// to 1 with FPS lines, F then hides the counter, and holding G zeroes gravity until
		// release. In the plain Boot below, the same keys leave timeScale at 1 and the counter on.
		GameRun.Boot("Menu");
		Assert.True(GameRun.WaitFor("Game: state Menu"));
		GameRun.Do("key Tab", "wait 30");
		Assert.Equal(0.25f, Time.timeScale, 2);
		Assert.Contains(GameRun.Do("key Tab", "wait 30"), l => l.StartsWith("FPS "));
		Assert.Equal(1f, Time.timeScale, 2);
		Assert.DoesNotContain(GameRun.Do("key F", "wait 1"), l => l.StartsWith("FPS "));
		Assert.False(FPSCounter.Get().gameObject.activeSelf);
		Vector3 gravity = Physics.gravity;
		GameRun.Do("key G hold", "wait 2");
		Assert.Equal(Vector3.zero, Physics.gravity);
		GameRun.Do("key G release", "wait 2");
		Assert.Equal(gravity, Physics.gravity);

		GameRun.Boot();
		Assert.True(GameRun.WaitFor("Game: state Menu"));
		GameRun.Do("key Tab", "wait 30", "key F", "wait 1");
		Assert.Equal(1f, Time.timeScale, 2);
		Assert.True(FPSCounter.Get().gameObject.activeSelf);
		Assert.StartsWith("FPS ", FPSCounter.Get().GetComponentInChildren<GUIText>().text);
	}

	[Fact]
	public void TheScreenshotCommandWritesThePngIntoTheSaveFolderOnTheNextFrame()
	{
		GameRun.Boot("Menu");
		Assert.True(GameRun.WaitFor("Game: state Menu"));
		GameRun.Do("screenshot");
		// There is no file right after the command and one appears within two frames, so the
		// capture is written on a later frame.
		Assert.Empty(Directory.GetFiles(GameRun.saveDir, "screenshot *.png"));
		GameRun.Do("wait 2");
		string[] shots = Directory.GetFiles(GameRun.saveDir, "screenshot *.png");
		Assert.Single(shots);
		byte[] png = File.ReadAllBytes(shots[0]);
		// A PNG's width is the big-endian 32-bit value at bytes 16 to 19, after the 8-byte
		// signature and the IHDR chunk's length and type; the bytes 00 00 3C 00 give 15360.
		Assert.Equal(15360, (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19]);
		Assert.Equal(0f, Time.timeScale);
	}

	[Fact]
	public void PostOnTwitterSignsInWithAPinKeepsItAndPostsTheScoreWithItsPicture()
	{
		GameRun.Boot();
		Assert.True(GameRun.WaitFor("Game: state Menu"));
		PostOnTwitter twitter = PostOnTwitter.Get();
		Assert.Equal(PostOnTwitter.State.NeedsAccess, twitter.currentState);
		twitter.RequestAccess();
		GameRun.Do("wait 2");
		Assert.Equal(PostOnTwitter.State.NeedsPIN, twitter.currentState);
		// A PIN with a letter, 12a4, sends the state back to NeedsAccess, so access is requested
		// again before 1234 reaches CanTweet.
		twitter.EnterPIN("12a4");
		GameRun.Do("wait 2");
		Assert.Equal(PostOnTwitter.State.NeedsAccess, twitter.currentState);
		twitter.RequestAccess();
		GameRun.Do("wait 2");
		twitter.EnterPIN("1234");
		GameRun.Do("wait 2");
		Assert.Equal(PostOnTwitter.State.CanTweet, twitter.currentState);

		// Counting the posts first keeps posts from earlier tests out of the check: exactly one
		// new post must follow, with its text and a media label taken from the 240x135 texture.
		int posts = SocialIntegration.Twitter.API.posts.Count;
		PetitionChecker<int> checker = new PetitionChecker<int>(0);
		twitter.TweetMessage("I scored 1234 points", new Texture2D(240, 135), checker);
		GameRun.Do("wait 60");
		Assert.Equal(PostOnTwitter.State.WaitingForResponse, twitter.currentState);
		GameRun.Do("wait 200");
		Assert.Equal(PostOnTwitter.State.CanTweet, twitter.currentState);
		Assert.Equal(posts + 1, SocialIntegration.Twitter.API.posts.Count);
		Assert.Equal("I scored 1234 points", SocialIntegration.Twitter.API.posts[posts].text);
		Assert.Equal("texture 240x135", SocialIntegration.Twitter.API.posts[posts].media);

		Assert.Equal(SocialIntegration.Twitter.API.screenName, PlayerPrefs.GetString("TwitterUserScreenName"));
	}

	[Fact]
	public void AnAIAddedOnTheSelectionScreenHuntsAndKillsTheIdlePlayer()
	{
		GameRun.Boot("Menu");
		GameRun.Seed(0);
		Assert.True(GameRun.WaitFor("Versus", 500));
		GameRun.Do("wait 150", "4 MoveHorizontal 1", "wait 3", "4 MoveHorizontal 0", "wait 60", "4 MoveHorizontal 1", "wait 3", "4 MoveHorizontal 0", "wait 60");
		GameRun.Do("4 Select", "wait 120", "4 Select", "wait 120", "4 Select", "wait 200", "4 PlayerJoin", "wait 200", "4 AddAI", "wait 260", "4 StartGame");
		Assert.True(GameRun.WaitFor("Game: state InGame, mode DeathMatch", 600));
		PlayerStats ai = PlayerManager.main.activePlayers[1];
		Assert.True(ai.c_playerController.IsAI());
		Vector3 start = ai.transform.position;
		// Waits in 20-frame steps for at most 2400 frames and stops at the first kill; the asserts
		// then need exactly one kill, one death for player 0, and a changed AI position.
		for (int f = 0; f < 2400 && ai.GetTotalKills() == 0; f += 20) GameRun.Do("wait 20");
		Assert.Equal(1, ai.GetTotalKills());
		Assert.Equal(1, PlayerManager.main.activePlayers[0].GetDeaths());
		Assert.NotEqual(start, ai.transform.position);
	}

	[Fact]
	public void LearnFromPlayerTrainsTheNetOnAHumanInputsAndSavesItOnQuit()
	{
		string saved = Engine.dataPath;
		try
		{
			GameRun.Boot("GameBattle");
			Engine.LoadScene("LearnFromPlayer");
			GameRun.Seed(0);
			Assert.True(GameRun.WaitFor("Game: state InGame, mode DeathMatch", 600));
			GameRun.Do("wait 150", "0 MoveHorizontal -1", "wait 400");
			// The path moves to the temp folder only after the 400 frames of play, just before
			// Quit, so the run starts with the usual data and the net saved on Quit lands in the
			// temp folder.
			Engine.dataPath = Path.Combine(Path.GetTempPath(), "game-tests-data-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(Engine.dataPath, "Resources", "ai"));
			Engine.Quit();
			Assert.Contains("Saved net: netPlayTest", GameRun.log);
			Assert.Contains(GameRun.log, l => l.StartsWith("input: "));

			NeuralNet net = SaveLoadNeuralNet.LoadNet("netPlayTest");
			net.FeedForward(new[] { -0.5f, 0f, 0f, 0f, -0.3f, -0.2f });
			net.GetResults(out List<float> results);
			Assert.InRange(results[1], -1f, -0.5f);
			Assert.Empty(GameRun.Exceptions());
		}
		finally
		{
			Engine.dataPath = saved;
		}
	}

	[Fact]
	public void WithATwitchChannelSetTheTwitchSurvivalLevelShowsTheChatAndCountsItsVotes()
	{
		GameRun.Boot();
		GameRun.Seed(0);
		GameRun.Do("wait 700", "4 Select", "wait 200", "4 OptionsMenu", "wait 30");
		for (int i = 0; i < 6; i++) GameRun.Do("4 MoveVertical -1", "wait 2", "4 MoveVertical 0", "wait 2");
		GameRun.Do("wait 30", "4 Select", "wait 10", "type MyChannel", "wait 30", "4 OptionsMenu", "wait 60");
		GameRun.Do("4 MoveHorizontal 1", "wait 3", "4 MoveHorizontal 0", "wait 60", "4 Select", "wait 120");
		for (int i = 0; i < 5; i++) GameRun.Do("4 MoveHorizontal 1", "wait 3", "4 MoveHorizontal 0", "wait 40");
		Assert.Contains("twitch", GameRun.Do("wait 60"));
		GameRun.Do("4 Select", "wait 200", "4 PlayerJoin", "wait 200", "4 StartGame");
		Assert.True(GameRun.WaitFor("Type to <b>VOTE!</b>", 900));
		Assert.Equal(new[] { "mychannel" }, TwitchChatter.TwitchChatClient.singleton.joinedChannels);

		List<string> options = GameRun.Do("wait 120").FindAll(l => l.StartsWith("'"));
		Assert.Equal(3, options.Count);
		string first = options[0].Split('\'')[1], last = options[2].Split('\'')[1];
		// viewer1 shows as a chat line. viewer2 sends the first option exactly and viewer3 sends
		// the last one upper-cased with a !. Both count as votes: each name shows on the line
		// right after its option and never as a chat line.
		List<string> screen = GameRun.Do("chat viewer1 hello streamer", "wait 30", "chat viewer2 " + first, "chat viewer3 " + last.ToUpper() + "!", "wait 30");
		Assert.Contains("<b><size=40>viewer1</size></b>: hello streamer ", screen);
		Assert.Equal(screen.IndexOf(options[0]) + 1, screen.IndexOf("viewer2"));
		Assert.Equal(screen.IndexOf(options[2]) + 1, screen.IndexOf("viewer3"));
		Assert.DoesNotContain(screen, l => l.Contains("viewer2</size>") || l.Contains("viewer3</size>"));

		GameRun.Do("wait 2400");
		Assert.NotEmpty(EnemyManager.main.GetActiveEnemies());
		Assert.Empty(GameRun.Exceptions());
	}
}
