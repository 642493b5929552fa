using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : SingletonMonoBehaviour<GameManager>
{
    public List<int> hiScores;

    public int gameType;

    public int currentBattleTurn;


    public bool isShowMeronImage;
    public bool isShowSuicaImage;


    // Start is called before the first frame update
    void Start()
    {
        // Keeps this object and its fields alive when a new scene loads.
        DontDestroyOnLoad(gameObject);
    }

    // Update is called once per frame
    void Update()
    {
        

    }

}
