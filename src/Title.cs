/*
 * Runs the title screen. Start first applies default volumes, then uses GameManager.gameType to
 * either show the title (select the single button, play title BGM) or jump straight into a game
 * mode. It then restores saved volumes, high scores and image flags from ES3 storage. Window
 * handlers hide the top, rule and config windows and show one, then select a button so UI
 * navigation has a focused element. Game buttons record the mode in gameType, hide this object and
 * activate the game objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using KanKikuchi.AudioManager;
using UniRx;
using DG.Tweening;
using UnityEngine.Events;

public class Title : SingletonMonoBehaviour<Title>
{
    [SerializeField] public UnityEngine.GameObject singleButton;
    [SerializeField] public UnityEngine.GameObject battleButton;
    [SerializeField] public UnityEngine.GameObject ruleButton;
    [SerializeField] public UnityEngine.GameObject configButton;
    [SerializeField] public UnityEngine.GameObject topWindow;
    [SerializeField] public UnityEngine.GameObject ruleWindow;
    [SerializeField] public UnityEngine.GameObject configWindow;
    [SerializeField] public UnityEngine.GameObject configCloseButton;
    [SerializeField] public UnityEngine.UI.Slider bgmSlider;
    [SerializeField] public UnityEngine.UI.Slider seSlider;

    [SerializeField] public UnityEngine.GameObject mainGame_single;

    [SerializeField] public UnityEngine.GameObject mainGame_battle_1;
    [SerializeField] public UnityEngine.GameObject mainGame_battle_2;
    [SerializeField] public List<GameObject> resolutionButtons;
    [SerializeField] public UnityEngine.GameObject scoreResetDialog;
    [SerializeField] public UnityEngine.GameObject hatena_meron;
    [SerializeField] public UnityEngine.GameObject hatena_suica;

    void Start()
    {
        // These defaults stay in effect only when no saved volume key exists below.
        BGMManager.Instance.ChangeBaseVolume(0.1f);
        SEManager.Instance.ChangeBaseVolume(0.5f);
        // Value 0 shows the title; 1 and 2 re-enter the mode those button handlers recorded. The
        // loading below still runs after such a jump, because deactivating this object does not
        // stop the method.
        if (GameManager.Instance.gameType == 0)
        {
            singleButton.GetComponent<Button>().Select();
            BGMManager.Instance.Play("Warm Summer Nights", 1f, 0f, 1f, true, false);
        }
        else if(GameManager.Instance.gameType == 1)
        {
            OnClickSingleButton();
        }
        else if (GameManager.Instance.gameType == 2)
        {
            OnClickBattleButton();
        }

        if (ES3.KeyExists("BGM_Volume"))
        {
            bgmSlider.value = ES3.Load<float>("BGM_Volume");
            BGMManager.Instance.ChangeBaseVolume(ES3.Load<float>("BGM_Volume"));
        }
        if (ES3.KeyExists("SE_Volume"))
        {
            seSlider.value = ES3.Load<float>("SE_Volume");
            SEManager.Instance.ChangeBaseVolume(ES3.Load<float>("SE_Volume"));
        }
        if (ES3.KeyExists("HiScore_1"))
        {
            // Key HiScore_1 fills index 0. Indexing requires hiScores to already hold at least
            // five entries, or this throws.
            GameManager.Instance.hiScores[0] = ES3.Load<int>("HiScore_1");
        }
        if (ES3.KeyExists("HiScore_2"))
        {
            GameManager.Instance.hiScores[1] = ES3.Load<int>("HiScore_2");
        }
        if (ES3.KeyExists("HiScore_3"))
        {
            GameManager.Instance.hiScores[2] = ES3.Load<int>("HiScore_3");
        }
        if (ES3.KeyExists("HiScore_4"))
        {
            GameManager.Instance.hiScores[3] = ES3.Load<int>("HiScore_4");
        }
        if (ES3.KeyExists("HiScore_5"))
        {
            GameManager.Instance.hiScores[4] = ES3.Load<int>("HiScore_5");
        }
        if (ES3.KeyExists("isShowMeronImage"))
        {
            GameManager.Instance.isShowMeronImage = ES3.Load<bool>("isShowMeronImage");
        }
        if (ES3.KeyExists("isShowSuicaImage"))
        {
            GameManager.Instance.isShowSuicaImage = ES3.Load<bool>("isShowSuicaImage");
        }
        // Once a flag is true, its hatena object is hidden for the whole session, since nothing
        // here reactivates it.
        if (GameManager.Instance.isShowMeronImage)
        {
            hatena_meron.SetActive(false);
        }
        if (GameManager.Instance.isShowSuicaImage)
        {
            hatena_suica.SetActive(false);
        }
    }

    public void OnClickScoreResetButton()
    {
        scoreResetDialog.SetActive(true);
        SEManager.Instance.Play("ドーン", 1, 0, 1, false);
        // The stored keys run from highest to lowest, so HiScore_1 = 500 is read into index 0 by
        // Start.
        ES3.Save<int>("HiScore_1", 500);
        ES3.Save<int>("HiScore_2", 400);
        ES3.Save<int>("HiScore_3", 300);
        ES3.Save<int>("HiScore_4", 200);
        ES3.Save<int>("HiScore_5", 100);
        GameManager.Instance.hiScores.Clear();
        GameManager.Instance.hiScores.Add(100);
        GameManager.Instance.hiScores.Add(200);
        GameManager.Instance.hiScores.Add(300);
        GameManager.Instance.hiScores.Add(400);
        GameManager.Instance.hiScores.Add(500);
        // The descending sort turns 100..500 into 500, 400, 300, 200, 100, matching the stored
        // keys index for index.
        GameManager.Instance.hiScores.Sort((a, b) => b - a);
        // Hides the dialog after 3 seconds. AddTo(this) disposes the timer if this component is
        // destroyed first.
        Observable.Timer(TimeSpan.FromSeconds(3))
                .Subscribe(_ =>
                {
                    scoreResetDialog.SetActive(false);
                })
                .AddTo(this);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    // メインゲームページ
    public void OnClickSingleButton()
    {
        GameManager.Instance.gameType = 1;
        // Turning off the title object hides its buttons and windows together.
        this.gameObject.SetActive(false);
        mainGame_single.SetActive(true);
        BGMManager.Instance.Stop();
    }

    public void OnClickBattleButton()
    {
        GameManager.Instance.gameType = 2;
        this.gameObject.SetActive(false);
        mainGame_battle_1.SetActive(true);
        mainGame_battle_2.SetActive(true);
        BGMManager.Instance.Stop();
    }

    // ルールボタンを押したらルールページ
    public void OnClickRuleButton()
    {
        // Hiding all three windows before showing one leaves exactly one active, whatever the
        // prior state. Here ruleWindow ends active.
        topWindow.SetActive(false);
        ruleWindow.SetActive(false);
        configWindow.SetActive(false);
        ruleWindow.SetActive(true);
        // The rule window object itself needs a Button component. Otherwise GetComponent returns
        // null and Select throws.
        ruleWindow.GetComponent<Button>().Select();
    }

    // ルールページから戻るボタンを押したら
    public void OnClickRuleWindowButton()
    {
        topWindow.SetActive(false);
        ruleWindow.SetActive(false);
        configWindow.SetActive(false);
        topWindow.SetActive(true);
        // Returning focus to the button that opened the page keeps the navigation position.
        ruleButton.GetComponent<Button>().Select();
    }

    // コンフィグボタンを押したらコンフィグページ
    public void OnClickConfigButton()
    {
        topWindow.SetActive(false);
        ruleWindow.SetActive(false);
        configWindow.SetActive(false);
        configWindow.SetActive(true);
        configCloseButton.GetComponent<Button>().Select();
    }
    // コンフィグページから閉じるを押したら
    public void OnClickCloseConfigButton()
    {
        topWindow.SetActive(false);
        ruleWindow.SetActive(false);
        configWindow.SetActive(false);

        // Volumes are saved only here. Slider changes apply live through the handlers below but
        // are not stored unless the config page is closed.
        ES3.Save<float>("BGM_Volume", bgmSlider.value);
        ES3.Save<float>("SE_Volume", seSlider.value);

        topWindow.SetActive(true);
        configButton.GetComponent<Button>().Select();
    }

    public void OnValueChangedBGMSlider(Slider _slider)
    {
        // Called from the slider's value event, so the volume changes while the slider is dragged.
        BGMManager.Instance.ChangeBaseVolume(_slider.value);
    }

    public void OnValueChangedSESlider(Slider _slider)
    {
        SEManager.Instance.ChangeBaseVolume(_slider.value);
    }

    public void EndDrag() {
        // Plays a confirmation sound when the slider drag ends.
        SEManager.Instance.Play("決定ボタンを押す42", 1, 0, 1, false);
    }

    public void OnClickResolutionButton(GameObject _Button)
    {
        // Buttons are matched by reference against entries 0 to 4, so the list needs five entries
        // or indexing throws. A button not in the list changes nothing. For example,
        // resolutionButtons[2] gives a 1600×900 window, since false means not fullscreen.
        if (_Button == resolutionButtons[0])
        {
            Screen.SetResolution(720, 480, false);
        }
        if (_Button == resolutionButtons[1])
        {
            Screen.SetResolution(1280, 720, false);
        }
        if (_Button == resolutionButtons[2])
        {
            Screen.SetResolution(1600, 900, false);
        }
        if (_Button == resolutionButtons[3])
        {
            Screen.SetResolution(1920, 1080, false);
        }
        if (_Button == resolutionButtons[4])
        {
            Screen.SetResolution(2560, 1440, false);
        }
    }
}
