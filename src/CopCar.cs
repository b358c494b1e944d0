using UnityEngine;

/// <summary>
/// Siren and lights of a cop car: while the game runs the siren plays and the lights h1..h5 flash
/// one after another, each for duration seconds. A crash ends both.
/// </summary>
public class CopCar : MonoBehaviour
{
    public AudioSource siren;
    public AudioSource honk;
    public GameObject h1;
    public GameObject h2;
    public GameObject h3;
    public GameObject h4;
    public GameObject h5;
    public float duration = 0.1f;

    private Car mCar;
    private GameObject[] mLights;
    private bool mRunning = false;
    private int mLight = 0;
    private float mTime = 0.0f;

    /// <summary>
    /// Public because Hackervan adds this component to the car it took over and calls Awake again
    /// once it has filled in the fields. A game already running starts the siren at once.
    /// </summary>
    public void Awake()
    {
        mCar = GetComponent<Car>();
        mLights = new GameObject[] { h1, h2, h3, h4, h5 };
        mRunning = false;
        SetLights(-1);
        if (GameSceneManager.GameStarted && mCar != null && !mCar.HasCrashed)
        {
            StartSiren();
        }
    }

    void OnGameStart()
    {
        StartSiren();
    }

    void OnCrashed()
    {
        mRunning = false;
        if (siren != null)
        {
            siren.Stop();
        }
        SetLights(-1);
    }

    void Update()
    {
        if (!mRunning)
        {
            return;
        }
        // Steps at most one light per frame, timed from the last step as CopLight does.
        mTime += Time.deltaTime;
        if (mTime >= duration)
        {
            mTime = 0.0f;
            mLight = (mLight + 1) % mLights.Length;
            SetLights(mLight);
        }
    }

    private void StartSiren()
    {
        if (mRunning)
        {
            return;
        }
        mRunning = true;
        mLight = 0;
        mTime = 0.0f;
        SetLights(mLight);
        if (siren != null)
        {
            siren.Play();
        }
    }

    private void SetLights(int on)
    {
        for (int i = 0; i < mLights.Length; ++i)
        {
            if (mLights[i] != null)
            {
                mLights[i].SetActive(i == on);
            }
        }
    }
}
