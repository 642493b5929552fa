/*
 * Drives the whole game through typed commands and checks three things: the printed log, scene
 * objects found by name, and keys in the save file. xUnit builds a new instance for every test, so
 * the constructor runs before each one. It deletes the save file, seeds the random generator and
 * sends console output into one shared writer. Start then boots the program afresh, and Run feeds
 * commands whose printed results pile up in that writer. The helpers locate objects, read a
 * board's MainGame component, gather the pieces in play and place pieces directly, so that merges
 * and dead-zone cases can be set up without relying on random drops.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is one world, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    /// <summary>
    /// Collects all console output once the constructor redirects it. Start empties it, but Run
    /// returns its full text, so a Run result also holds everything printed since the last Start.
    /// </summary>
    readonly StringWriter output = new StringWriter();

    public GameTests()
    {
        // Removes any keys saved by an earlier test; File.Delete raises no error when the file is
        // absent.
        File.Delete("SaveFile.es3");
        // A fixed seed makes the piece queue repeat on every run, which the drop-until-merge and
        // play-until-game-over loops depend on.
        UnityEngine.Random.InitState(1);
        Console.SetOut(output);
    }

    // A new run of the start, then the typed commands; returns what was printed.
    string Start(params string[] commands)
    {
        // Clearing happens before Boot so the returned text starts with this boot's output.
        output.GetStringBuilder().Clear();
        Program.Boot();
        return Run(commands);
    }

    string Run(params string[] commands)
    {
        // Each command is handled fully before the next one, so a "wait" covers everything queued
        // ahead of it.
        foreach(var c in commands){ Program.Command(c); }
        return output.ToString();
    }

    static GameObject Find(string name) => GameObject.Find(name);
    static MainGame Board(string name) => Find(name).GetComponent<MainGame>();
    /// <summary>
    /// Keeps objects that are active in the hierarchy and have a FacePiece whose isActive is set;
    /// the `f &amp;&amp;` test uses Unity's bool conversion to skip objects without the component.
    /// </summary>
    static FacePiece[] Pieces() => Engine.objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<FacePiece>()).Where(f => f && f.isActive).ToArray();

    // Puts a piece in play from the board's prefabs, as a merge does.
    static FacePiece Spawn(MainGame board, int index, float x, float y)
    {
        var piece = UnityEngine.Object.Instantiate(board.facePieces[index].gameObject, new Vector3(x, y), Quaternion.identity).GetComponent<FacePiece>();
        // Linking the board and setting both flags makes the copy count as a piece already in play
        // rather than one held on the cursor, so Pieces() includes it.
        piece.mainGame = board;
        piece.isActive = piece.isDropped = true;
        return piece;
    }

    [Fact]
    public void TitleStartLoadsTheSaves()
    {
        // The test expects slot 1 to load 900 while slots 2–5 keep their defaults of 200–500, and
        // the saved flag to remove HatenaSuica but not HatenaMeron.
        ES3.Save("BGM_Volume", 0.25f);
        ES3.Save("HiScore_1", 900);
        ES3.Save("isShowSuicaImage", true);
        var text = Start("show");
        Assert.Contains("BGM play Warm Summer Nights", text);
        Assert.Contains("SingleButton (selected)", text);
        Assert.Contains("BGM volume 0.25", text);
        Assert.Equal(0.25f, Title.Instance.bgmSlider.value);
        Assert.Equal(new[] { 900, 200, 300, 400, 500 }, GameManager.Instance.hiScores);
        Assert.Null(Find("HatenaSuica"));
        Assert.NotNull(Find("HatenaMeron"));
    }

    [Fact]
    public void TitleStartWithoutSaveFileKeepsTheDefaults()
    {
        var text = Start();
        // With no save file, SE volume prints 0.5 even though seSlider is expected to stay at 0.
        Assert.EndsWith("BGM play Warm Summer Nights at volume 0.1", text.Trim());
        Assert.Contains("SE volume 0.5", text);
        Assert.Equal(0f, Title.Instance.seSlider.value);
        Assert.Equal(new[] { 100, 200, 300, 400, 500 }, GameManager.Instance.hiScores);
        Assert.NotNull(Find("HatenaSuica"));
    }

    [Fact]
    public void RulePageAndBack()
    {
        Start("click RuleButton");
        Assert.NotNull(Find("RuleWindow"));
        Assert.Null(Find("TopWindow"));
        Assert.Null(Find("ConfigWindow"));
        // Leaving the rule page restores the top window with RuleButton selected.
        Assert.Contains("RuleButton (selected)", Run("click RuleWindow", "show"));
        Assert.NotNull(Find("TopWindow"));
        Assert.Null(Find("RuleWindow"));
    }

    [Fact]
    public void ConfigSlidersChangeTheVolumeAndCloseSavesThem()
    {
        // Sliders take effect at once, printing the new BGM volume and playing an SE at 0.6, but
        // nothing is saved until the config window closes; the second Start proves this by
        // reloading 0.3 and 0.6.
        var text = Start("click ConfigButton", "slide BGMSlider 0.3", "slide SESlider 0.6");
        Assert.Null(Find("TopWindow"));
        Assert.Contains("BGM volume 0.3", text);
        Assert.Contains("SE play 決定ボタンを押す42 at volume 0.6", text);
        Assert.False(ES3.KeyExists("BGM_Volume"));
        Run("click ConfigCloseButton");
        Assert.NotNull(Find("TopWindow"));
        Assert.Null(Find("ConfigWindow"));
        text = Start();
        Assert.Equal(0.3f, Title.Instance.bgmSlider.value);
        Assert.Equal(0.6f, Title.Instance.seSlider.value);
        Assert.Contains("SE volume 0.6", text);
    }

    [Fact]
    public void ResolutionButtonsSetTheWindowAndOthersChangeNothing()
    {
        Start("click ConfigButton");
        // Each resolution button is expected to leave windowed mode at its own size.
        foreach(var (width, height) in new[] { (720, 480), (1280, 720), (1600, 900), (1920, 1080), (2560, 1440) }){
            Run($"click Resolution{width}x{height}");
            Assert.Equal((width, height, false), (Screen.width, Screen.height, Screen.fullScreen));
        }
        // Passing a button that is not a resolution button must leave the last size, 2560x1440,
        // unchanged.
        Title.Instance.OnClickResolutionButton(Title.Instance.configCloseButton);
        Assert.Equal((2560, 1440), (Screen.width, Screen.height));
    }

    [Fact]
    public void ScoreResetSavesTheDefaultsAndShowsItsDialogFor3Seconds()
    {
        Start("click ConfigButton");
        // The extra 999 shows that the reset replaces the list instead of trimming it, leaving 500
        // down to 100 both in memory and in HiScore_1..5.
        GameManager.Instance.hiScores.Add(999);
        Run("click ScoreResetButton");
        Assert.Equal(new[] { 500, 400, 300, 200, 100 }, GameManager.Instance.hiScores);
        Assert.Equal(new[] { 500, 400, 300, 200, 100 }, Enumerable.Range(1, 5).Select(i => ES3.Load<int>("HiScore_" + i)));
        // The dialog is still shown at 2.9 s and gone by 3.1 s.
        Run("wait 2.9");
        Assert.NotNull(Find("ScoreResetDialog"));
        Run("wait 0.2");
        Assert.Null(Find("ScoreResetDialog"));
    }

    [Fact]
    public void SinglePlayCountsDownMovesAndDrops()
    {
        // At 2.9 s there is no piece and no game BGM yet; by 3.3 s the music starts, the ready
        // banner sits at y 1080, the ranking is built from the scores and ten queued pieces of
        // index 0–4 exist, with only the first shown.
        var text = Start("click SingleButton", "wait 2.9");
        var board = Board("MainGame_Single");
        Assert.Null(board.currentFacePiece);
        Assert.DoesNotContain("QuirkyWaltz", text);
        text = Run("wait 0.4");
        Assert.Contains("BGM play QuirkyWaltz", text);
        Assert.Equal(1080f, board.ready.GetComponent<RectTransform>().anchoredPosition.y);
        Assert.Equal("１位　　500\n２位　　400\n３位　　300\n４位　　200\n５位　　100", board.scoreRankingText.text);
        Assert.Equal(10, board.nextFacePieces.Count);
        Assert.All(board.nextFacePieces, f => Assert.InRange(f.index, 0, 4));
        Assert.Equal(new[] { true }.Concat(Enumerable.Repeat(false, 9)), board.nextFacePieces.Select(f => f.gameObject.activeSelf));
        Run("right 3");
        Assert.Equal(6.5f, board.cursor.transform.position.x);
        // Going from 6.5 to about 1.5 after holding left for 1 s works out to roughly 5 units per
        // second.
        Run("left 1");
        Assert.Equal(1.5f, board.cursor.transform.position.x, 0.1f);
        var piece = board.currentFacePiece;
        // 0.45 s after release the cursor is empty and the released piece has fallen below y 6.
        Run("drop", "wait 0.45");
        Assert.Null(board.currentFacePiece);
        Assert.True(piece.transform.position.y < 6f);
        // A press held on past the refill leaves the new piece on the cursor.
        Run("drop 0.15");
        Assert.NotNull(board.currentFacePiece);
        Assert.Equal(10, board.nextFacePieces.Count);
    }

    [Fact]
    public void DroppedPiecesOfOneIndexMerge()
    {
        Start("click SingleButton", "wait 3.1");
        var board = Board("MainGame_Single");
        int drops = 0;
        // Drops up to 20 times, 0.6 s apart, and stops at the first score.
        for(; drops < 20 && board.score == 0; drops++){ Run("drop", "wait 0.6"); }
        // One pair became one piece of index+1, scoring its triangular number.
        Assert.Contains(board.score, new[] { 1, 3, 6, 10, 15 });
        Assert.Equal(board.score.ToString(), board.scoreText.text);
        // One fewer piece than drops, because two pieces became one.
        Assert.Equal(drops - 1, Pieces().Length);
        // For example, two index-1 pieces make index 2, and (2+1)*2/2 = 3.
        Assert.Contains(Pieces(), f => (f.index + 1) * f.index / 2 == board.score);
    }

    [Fact]
    public void MergeRules()
    {
        Start("click SingleButton", "wait 0.1");
        var board = Board("MainGame_Single");
        // Index 1 at -3 and index 2 at -2.25 start close together but differ; the two index-2
        // pieces at 2 and 3 form the pair.
        Spawn(board, 1, -3f, 4f);
        Spawn(board, 2, -2.25f, 4f);
        Spawn(board, 2, 2f, 4f);
        Spawn(board, 2, 3f, 4f);
        Run("wait 0.1");
        // Different indices stay; the pair scores once and becomes one of index+1 between them.
        Assert.Equal(new[] { 1, 2, 3 }, Pieces().Select(f => f.index).OrderBy(i => i));
        // The new index-3 piece sits at the midpoint (2+3)/2 = 2.5, and its score is 4*3/2 = 6.
        Assert.Equal(2.5f, Pieces().Single(f => f.index == 3).transform.position.x, 0.01f);
        Assert.Equal(6, board.score);
        Assert.NotNull(Find("EraceParticle(Clone)"));
        // The particle effect is expected to clear within 3 s.
        Run("wait 3");
        Assert.Null(Find("EraceParticle(Clone)"));
    }

    [Fact]
    public void MergingIndex8SavesItsUnlockAndIndex10PairVanishes()
    {
        Start("click SingleButton", "wait 0.1");
        var board = Board("MainGame_Single");
        // The index-8 pair makes index 9 and scores 10*9/2 = 45, saves the melon unlock and
        // removes HatenaMeron; the index-10 pair leaves no piece and scores 12*11/2 = 66, so only
        // the 9 remains.
        Spawn(board, 8, -4f, 5f);
        Spawn(board, 8, -2.4f, 5f);
        Spawn(board, 10, 1.4f, 5f);
        Spawn(board, 10, 4f, 5f);
        Run("wait 0.1");
        Assert.True(ES3.Load<bool>("isShowMeronImage"));
        Assert.Null(Find("HatenaMeron"));
        Assert.Equal(new[] { 9 }, Pieces().Select(f => f.index));
        Assert.Equal(45 + 66, board.score);
    }

    [Fact]
    public void SingleGameEndsSavesTheScoreAndGoesBack()
    {
        Start("click SingleButton", "wait 3.1");
        var board = Board("MainGame_Single");
        // Alternating short left and right moves stack drops until life goes below zero, with at
        // most 60 tries.
        for(int i = 0; i < 60 && !board.isGameOver; i++){ Run(i % 2 == 0 ? "left 0.7" : "right 1.3", "drop", "wait 0.5"); }
        Assert.True(board.isGameOver);
        Assert.True(board.life < 0f);
        Assert.Equal(board.score.ToString(), board.gameoverScoreText.text);
        Assert.NotNull(Find("Gameover"));
        // RetryButton is hidden at first and TitleButton appears after 4 s; by then the score is
        // in the list and the top five are saved.
        Assert.Null(Find("RetryButton"));
        var score = board.score;
        Run("wait 4");
        Assert.NotNull(Find("TitleButton"));
        Assert.Contains(score, GameManager.Instance.hiScores);
        Assert.Equal(GameManager.Instance.hiScores.Take(5), Enumerable.Range(1, 5).Select(i => ES3.Load<int>("HiScore_" + i)));
        // Retry restarts single play without the title screen, and esc returns to the top window
        // with gameType 0.
        Run("click RetryButton", "wait 3.1");
        Assert.Null(Find("Title"));
        Assert.Contains(score, GameManager.Instance.hiScores);
        Assert.NotNull(Board("MainGame_Single").currentFacePiece);
        Run("esc", "wait 0.1");
        Assert.NotNull(Find("TopWindow"));
        Assert.Equal(0, GameManager.Instance.gameType);
    }

    [Fact]
    public void DeadZoneDrainsOnlyAfterHalfASecondAndTheGameEndsOnce()
    {
        var text = Start("click SingleButton", "wait 3.1");
        var board = Board("MainGame_Single");
        // A kinematic piece at y 5.6 stays in the dead zone; life holds for 0.45 s, then drains
        // and shows Danger by 0.65 s.
        Spawn(board, 0, 3f, 5.6f).GetComponent<Rigidbody2D>().isKinematic = true;
        Run("wait 0.45");
        Assert.Equal(1f, board.life);
        Assert.Null(Find("Danger"));
        Run("wait 0.2");
        Assert.True(board.life < 1f);
        Assert.NotNull(Find("Danger"));
        // Forcing life to nearly zero ends the game; one score is added, giving six, and splitting
        // on that sound text leaves exactly one later part, so it played only once.
        board.life = 0.001f;
        text = Run("wait 0.5");
        Assert.Equal(6, GameManager.Instance.hiScores.Count);
        Assert.Single(text.Split("ドーン").Skip(1));
        Run("wait 4", "click TitleButton");
        Assert.NotNull(Find("TopWindow"));
    }

    [Fact]
    public void BattleHandsEachPieceToTheOtherBoard()
    {
        Start("click BattleButton", "wait 3.1");
        MainGame one = Board("MainGame_Battle_1"), two = Board("MainGame_Battle_2");
        Assert.NotNull(one.currentFacePiece);
        Assert.Null(two.currentFacePiece);
        // The first drop passes the turn, and the next piece goes to board two.
        Run("drop", "wait 0.55");
        Assert.Null(one.currentFacePiece);
        Assert.NotNull(two.currentFacePiece);
        Assert.Equal(2, GameManager.Instance.currentBattleTurn);
        // Only the board whose turn it is loses life.
        Spawn(one, 0, -8f, 5.6f).GetComponent<Rigidbody2D>().isKinematic = true;
        Spawn(two, 0, 8f, 5.6f).GetComponent<Rigidbody2D>().isKinematic = true;
        // Commands prefixed with 2 steer board two; only that board, whose turn it is, loses life,
        // and its cursor ends near x 13.
        Run("2 right 1", "wait 1");
        Assert.Equal(1f, one.life);
        Assert.True(two.life < 1f);
        Assert.Equal(13f, two.cursor.transform.position.x, 0.1f);
        Run("2 drop", "wait 0.55");
        Assert.NotNull(one.currentFacePiece);
    }

    [Fact]
    public void BattleResultForAWin()
    {
        Start("click BattleButton", "wait 3.1");
        MainGame one = Board("MainGame_Battle_1"), two = Board("MainGame_Battle_2");
        // With board two already over, board one, holding score 3, is expected to end too and win,
        // and RetryButton should appear.
        two.GameOver();
        one.score = 3;
        Run("wait 0.1");
        Assert.True(one.isGameOver);
        Assert.Equal(("1P Win!", "2P Lose"), (one.gameOverBattleText.text, two.gameOverBattleText.text));
        Assert.NotNull(Find("RetryButton"));
        Run("click RetryButton", "wait 0.1");
        Assert.NotNull(Find("MainGame_Battle_2"));
    }

    [Fact]
    public void BattleGoesBackToTheSameBoardAfterTheOtherEndsAndCanDraw()
    {
        Start("click BattleButton", "wait 3.1");
        MainGame one = Board("MainGame_Battle_1"), two = Board("MainGame_Battle_2");
        // After board two ends, drops stay with board one; when one also ends, both show Draw.
        Run("drop", "wait 0.55");
        two.GameOver();
        Run("wait 0.55", "drop", "wait 0.55");
        Assert.NotNull(one.currentFacePiece);
        Assert.Null(two.currentFacePiece);
        one.GameOver();
        Run("wait 0.1");
        Assert.Equal(("Draw", "Draw"), (one.gameOverBattleText.text, two.gameOverBattleText.text));
        Assert.NotNull(Find("TitleButton"));
    }
}
