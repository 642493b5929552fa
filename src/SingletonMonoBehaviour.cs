/*
 * Instance caches the first T found in the scene, runs its one-time Init, and logs an error if
 * none exists. Awake logs any extra copy as a duplicate.
 */
using UnityEngine;

public class SingletonMonoBehaviour<T> : MonoBehaviourWithInit where T : MonoBehaviourWithInit
{
    static T _instance;
    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = (T)FindObjectOfType(typeof(T));

                if (_instance == null)
                {
                    Debug.LogError(typeof(T) + " is nothing");

                }
                else
                {
                    _instance.InitIfNeeded();
                }
            }

            return _instance;
        }
    }

    protected sealed override void Awake()
    {
        if (this != Instance)
        {
            Debug.LogError(typeof(T) + " is duplicated");
            return;
        }
    }
}
