// The scene "MainGame", built in code as the Unity scene would hold it: the title with its windows,
// the evolution chart, and the single and battle boards, inactive until chosen.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the MainGame scene in code each time that scene loads: a chart holding two "?" texts, a
/// Title object whose fields point at its windows, buttons and sliders, and three MainGame boards,
/// each with walls, a dead-zone trigger, UI text and eleven piece prefabs. Buttons and sliders are
/// hooked to Title or MainGame handlers as they are made. The "?" pair is shared by the title and
/// all three boards, and the two battle boards reference each other. Everything but the chart and
/// the title's top window ends inactive.
/// </summary>
public static class Scene
{
    public static void Build()
    {
        var chart = Make("EvolutionChart", null);
        var hatenaMeron = MakeText("HatenaMeron", chart, "?").gameObject;
        var hatenaSuica = MakeText("HatenaSuica", chart, "?").gameObject;

        var title = Make("Title", null).AddComponent<Title>();
        var root = title.gameObject;
        var top = title.topWindow = Make("TopWindow", root);
        title.singleButton = MakeButton("SingleButton", top, title.OnClickSingleButton);
        title.battleButton = MakeButton("BattleButton", top, title.OnClickBattleButton);
        title.ruleButton = MakeButton("RuleButton", top, title.OnClickRuleButton);
        title.configButton = MakeButton("ConfigButton", top, title.OnClickConfigButton);
        title.ruleWindow = MakeButton("RuleWindow", root, title.OnClickRuleWindowButton);
        MakeText("RuleText", title.ruleWindow, "Drop the pieces. Two alike that touch become the next one.");
        var config = title.configWindow = Make("ConfigWindow", root);
        title.configCloseButton = MakeButton("ConfigCloseButton", config, title.OnClickCloseConfigButton);
        title.bgmSlider = MakeSlider("BGMSlider", config, title.OnValueChangedBGMSlider, title.EndDrag);
        title.seSlider = MakeSlider("SESlider", config, title.OnValueChangedSESlider, title.EndDrag);
        title.resolutionButtons = new List<GameObject>();
        foreach(var size in new[] { "720x480", "1280x720", "1600x900", "1920x1080", "2560x1440" }){
            // Declared before MakeButton assigns it, so the click handler, which runs later,
            // passes this resolution button's own object; declared inside the loop, each of the
            // five handlers captures its own variable.
            GameObject button = null;
            button = MakeButton("Resolution" + size, config, () => title.OnClickResolutionButton(button));
            title.resolutionButtons.Add(button);
        }
        MakeButton("ScoreResetButton", config, title.OnClickScoreResetButton);
        title.scoreResetDialog = MakeText("ScoreResetDialog", root, "The scores are reset.").gameObject;
        title.hatena_meron = hatenaMeron;
        title.hatena_suica = hatenaSuica;

        // Each root is offset by x and Make places children relative to it, so battle board 1's
        // cursor sits at world (-8, 6) and board 2's at (8, 6).
        var single = Board("MainGame_Single", 0, 0f, hatenaMeron, hatenaSuica);
        var battle1 = Board("MainGame_Battle_1", 1, -8f, hatenaMeron, hatenaSuica);
        var battle2 = Board("MainGame_Battle_2", 2, 8f, hatenaMeron, hatenaSuica);
        foreach(var board in new[] { battle1, battle2 }){
            board.mainGame_Battle_1 = battle1;
            board.mainGame_Battle_2 = battle2;
        }
        // Parked, so that 1P takes the first piece.
        battle2.setCurrentFacePieceTimer = float.MaxValue;
        title.mainGame_single = single.gameObject;
        title.mainGame_battle_1 = battle1.gameObject;
        title.mainGame_battle_2 = battle2.gameObject;
        // A deactivated board gets Awake and Start only on the first frame after it is activated,
        // since this engine wakes only objects active in the hierarchy.
        foreach(var g in new[] { title.ruleWindow, config, title.scoreResetDialog, single.gameObject, battle1.gameObject, battle2.gameObject }){
            g.SetActive(false);
        }
    }

    // One board: type 0 single, 1 and 2 the battle boards, its root offset by x.
    static MainGame Board(string name, int type, float x, GameObject hatenaMeron, GameObject hatenaSuica)
    {
        var board = Make(name, null, x).AddComponent<MainGame>();
        var g = board.gameObject;
        board.type = type;
        board.cursorSpeed = 5f;
        board.life = 1f;
        board.hatena_meron = hatenaMeron;
        board.hatena_suica = hatenaSuica;
        board.cursor = Make("Cursor", g, 0f, 6f);
        board.nextPosition = Make("NextPosition", g, 0f, 8.5f).transform;
        var box = Make("Box", g);
        // The floor's top is at y 3 (2.5 plus half of 1) and the walls' inner faces at x ±7 (7.5
        // minus half of 1), from y 2 to 10, leaving a well 14 wide.
        MakeWall("Floor", box, 0f, 2.5f, 16f, 1f);
        MakeWall("LeftWall", box, -7.5f, 6f, 1f, 8f);
        MakeWall("RightWall", box, 7.5f, 6f, 1f, 8f);
        // Above where a dropped piece is 0.5 s after its drop.
        var deadZone = MakeWall("DeadZone", g, 0f, 5.6f, 14f, 0.2f);
        // As a trigger it is left out of the walls that pieces are pushed out of, and Physics2D
        // instead sends DeadZone OnTriggerStay2D for each active circle overlapping y 5.5 to 5.7
        // across the well.
        deadZone.GetComponent<BoxCollider2D>().isTrigger = true;
        deadZone.AddComponent<DeadZone>().mainGame = board;
        board.scoreText = MakeText("ScoreText", g, "0");
        board.hiScoreText = MakeText("HiScoreText", g, "");
        board.ready = MakeText("Ready", g, "Ready").gameObject;
        board.lifeBar = Make("LifeBar", g, 0f, 0f, true).AddComponent<Image>();
        board.lifeFill = Make("LifeFill", board.lifeBar.gameObject, 0f, 0f, true).AddComponent<Image>();
        board.danger = Make("Danger", g);
        board.danger.AddComponent<SpriteRenderer>();
        board.danger.SetActive(false);
        var prefabs = Make("Prefabs", g);
        board.facePieces = new List<FacePiece>();
        for(int i = 0; i < 11; i++){
            var piece = Make("FacePiece" + i, prefabs).AddComponent<FacePiece>();
            piece.index = i;
            piece.myRigidbody2D = piece.gameObject.AddComponent<Rigidbody2D>();
            // The radius grows 0.1 per index: piece 0 is 0.3 and piece 10 is 1.3, 2.6 across.
            piece.gameObject.AddComponent<CircleCollider2D>().radius = 0.3f + 0.1f * i;
            board.facePieces.Add(piece);
        }
        board.eraceParticlePrefab = Make("EraceParticle", prefabs);
        // The inactive container keeps the eleven prefabs and the particle out of physics and
        // Update, which see only objects active in the hierarchy; Instantiate activates and
        // unparents each copy, so the copies do take part.
        prefabs.SetActive(false);
        // Only the single board gets the gameover panel, the ranking window and their buttons;
        // both battle boards get the battle panel instead.
        if(type == 0){
            board.gameover = Make("Gameover", g, 0f, 1080f, true);
            board.gameoverScoreText = MakeText("GameoverScoreText", board.gameover, "");
            board.retryButton = MakeButton("RetryButton", board.gameover, board.OnClickRetryButton);
            board.titleButton = MakeButton("TitleButton", board.gameover, board.OnClickTitleButton);
            board.scoreRankingWindow = Make("ScoreRankingWindow", g, 0f, 0f, true);
            board.scoreRankingText = MakeText("ScoreRankingText", board.scoreRankingWindow, "");
            foreach(var hidden in new[] { board.gameover, board.retryButton, board.titleButton, board.scoreRankingWindow }){ hidden.SetActive(false); }
        } else {
            board.gameoverBattle = Make("GameoverBattle", g, 0f, 1080f, true);
            board.gameOverBattleText = MakeText("GameOverBattleText", board.gameoverBattle, "");
            board.gameOverBattleScoreText = MakeText("GameOverBattleScoreText", board.gameoverBattle, "");
            board.gameoverBattle.SetActive(false);
            // Only battle board 1 holds the battle retry and title buttons; they share names with
            // the single board's, so finding them by name returns the first active one in the
            // object list.
            if(type == 1){
                board.gameOverBattle_RetryButton = MakeButton("RetryButton", g, board.OnClickRetryButton);
                board.gameOverBattle_TitleButton = MakeButton("TitleButton", g, board.OnClickTitleButton);
                board.gameOverBattle_RetryButton.SetActive(false);
                board.gameOverBattle_TitleButton.SetActive(false);
            }
        }
        return board;
    }

    static GameObject Make(string name, GameObject parent, float x = 0f, float y = 0f, bool ui = false)
    {
        var g = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        // Parenting before setting localPosition makes x and y relative to the parent; in the
        // other order SetParent would keep the world position and shift the object by the parent's
        // offset.
        g.transform.SetParent(parent?.transform);
        g.transform.localPosition = new Vector3(x, y);
        return g;
    }

    static GameObject MakeWall(string name, GameObject parent, float x, float y, float width, float height)
    {
        var g = Make(name, parent, x, y);
        g.AddComponent<BoxCollider2D>().size = new Vector2(width, height);
        return g;
    }

    static Text MakeText(string name, GameObject parent, string text)
    {
        var t = Make(name, parent, 0f, 0f, true).AddComponent<Text>();
        t.text = text;
        return t;
    }

    static GameObject MakeButton(string name, GameObject parent, UnityAction onClick)
    {
        var g = Make(name, parent, 0f, 0f, true);
        g.AddComponent<Button>().onClick.AddListener(onClick);
        return g;
    }

    static Slider MakeSlider(string name, GameObject parent, UnityAction<Slider> onValueChanged, UnityAction onEndDrag)
    {
        var slider = Make(name, parent, 0f, 0f, true).AddComponent<Slider>();
        // The handler gets the slider itself, not the float; in this engine the event fires only
        // when a new value, clamped to 0–1, differs from the current one.
        slider.onValueChanged.AddListener(_ => onValueChanged(slider));
        slider.onEndDrag.AddListener(onEndDrag);
        return slider;
    }
}
