/*
 * Measures frame rate in real time and uses it to set the target frame rate and step Unity's
 * quality level. Unless the game is paused, each Update adds the frame's real delta to running
 * averages for all, menu, gameplay and crash frames, which are logged on destroy. Outside the
 * startup block, non-default menus and blocked input, frames are averaged over updateInterval.
 * Each interval's mean feeds a smoothed averageFps, an eight-slot ring and the GUIText readout.
 * Once the ring holds eight fresh samples, its median against lowerBound and upperBound lowers or
 * raises quality, and every drop lengthens the wait before the next raise.
 */
using UnityEngine;

public class FPS : MonoBehaviour
{
    /// <summary>
    /// Ring of the last eight interval values. FRAMETIMES2 is a scratch copy that gets sorted for
    /// the median, so the ring order stays intact.
    /// </summary>
    public static float[] FRAMETIMES = new float[8];
    public static float[] FRAMETIMES2 = new float[8];
    /// <summary>
    /// Counts intervals, not frames. It is reset after each quality change, so the next decision
    /// waits for eight new samples.
    /// </summary>
    public static int FRAMETIMES_IDX = 0;
    public static int FRAMES_SINCE_START = 0;
    /// <summary>
    /// Exponential average in which each interval value weighs 1/10: starting at 30, an interval at
    /// 50 gives (270+50)/10 = 32.
    /// </summary>
    public static float averageFps = 30f;
    public static float lowerBound = 30f;
    public static float upperBound = 50f;

    public float updateInterval = 0.4f;
    public bool qualityChangeLogicEnabled = true;
    /// <summary>
    /// Seconds of scaled time after start during which interval measurement is skipped.
    /// </summary>
    private float mSceneLoadingBlock = 0.5f;
    private float accum = 0; // FPS accumulated over the interval
    private int frames = 0; // Frames drawn over the interval
    private float timeleft; // Left time for current interval
    /// <summary>
    /// Seconds that a quality drop blocks raises. It doubles on every drop, so successive drops add
    /// blocks of 5, 10 and 20 seconds.
    /// </summary>
    private float increaseBlock = 5f;
    private float increaseBlocked;
    private float lastUpdate;
    private GUIText mGuiText;
    private static bool msInitialized = false;

    private static FrameCounter totalFrames;
    private static FrameCounter totalGameFrames;
    private static FrameCounter totalCrashFrames;
    private static FrameCounter totalMenuFrames;

    /// <summary>
    /// Pairs a frame count with accumulated time. AverageFps returns 0 until time has been
    /// recorded.
    /// </summary>
    private struct FrameCounter
    {
        private float frameTime;
        private int frameCount;

        public float AverageFps
        {
            get
            {
                if (frameCount == 0 || frameTime == 0.0f)
                    return 0;
                return frameCount / frameTime;
            }
        }

        public void Record(float deltaTime)
        {
            frameTime += deltaTime;
            ++frameCount;
        }
    }

    void Start()
    {
        mGuiText = GetComponent<GUIText>();

        if (!mGuiText)
        {
            Debug.Log("UtilityFramesPerSecond needs a GUIText component!");
            enabled = false;
            return;
        }

        timeleft = updateInterval;
        lastUpdate = Time.realtimeSinceStartup;

        FRAMES_SINCE_START = 0;
        msInitialized = true;
    }

    void PrintFrameStats()
    {
        Debug.Log(string.Format("[FPS] Average FPS (overall/menu/game/crash): {0:0.00}/{1:0.00}/{2:0.00}/{3:0.00}",
            totalFrames.AverageFps, totalMenuFrames.AverageFps, totalGameFrames.AverageFps, totalCrashFrames.AverageFps));
    }

    void OnDestroy()
    {
        PrintFrameStats();
    }

    void Update()
    {
        // Real time keeps the measurement independent of Time.timeScale. On the first frame,
        // lastUpdate still holds the time from Start.
        float now = Time.realtimeSinceStartup;
        float delta = now - lastUpdate;
        lastUpdate = now;

        if (!TimeManager.IsPaused)
        {
            totalFrames.Record(delta);

            if (GameSceneManager.Active != null && GameSceneManager.GameStarted)
            {
                if (PlayerCar.active != null && PlayerCar.active.car.HasCrashed)
                    totalCrashFrames.Record(delta);
                else
                    totalGameFrames.Record(delta);
            }
            else
                totalMenuFrames.Record(delta);
        }

        // Time.deltaTime is scaled, so this block does not count down while timeScale is zero.
        mSceneLoadingBlock -= Time.deltaTime;
        if (mSceneLoadingBlock > 0f ||
            MainMenu.Instance != null && MainMenu.Instance.mode != MainMenu.MenuMode.Default ||
            GameScene.InputBlocked)
            return;

            timeleft -= delta;
            // The interval value is the mean of per-frame rates, not frames divided by time:
            // frames of 0.02 s and 0.04 s give (50+25)/2 = 37.5 rather than 33.3.
            accum += 1 / delta;
            ++frames;

            increaseBlocked -= delta;
            if (increaseBlocked < 0f)
                increaseBlocked = 0f;

            // interval ended - update GUI text and start new interval
            if (timeleft <= 0.0)
            {
                // display two fractional digits (f2 format)
                if (Time.timeScale > 0f)
                {
                    // This runs only while timeScale is above zero; otherwise the interval is
                    // dropped, though the counters below still reset.
                    float nFps = accum / frames;
                    averageFps = (((averageFps * 9f) + nFps) / 10f);
                    FRAMETIMES[FRAMETIMES_IDX] = nFps;
                    FRAMETIMES_IDX = (FRAMETIMES_IDX + 1) % FRAMETIMES.Length;
                    FRAMES_SINCE_START += 1;

                    // Menus, and a loaded scene before the game starts with input free, target 60
                    // fps unless the device is legacy. Running gameplay and blocked input target
                    // 30.
                    if ((GameSceneManager.Active == null || (!GameSceneManager.GameStarted && !GameScene.InputBlocked)))
                    {
                        if (GameSession.IsLegacyDevice())
                        {
                            Application.targetFrameRate = 30;
                        }
                        else
                        {
                            Application.targetFrameRate = 60;
                        }
                    }
                    else
                    {
                        Application.targetFrameRate = 30;
                    }

                    // --- DYNAMIC QUALITY ADJUSTEMENT ---
                    if (FRAMES_SINCE_START >= FRAMETIMES.Length)
                    {
                        int i;

                        // Copy the ring, then insertion-sort the copy. Index 4 of the eight sorted
                        // values is the upper of the two middle values.
                        for (i = 0; i < FRAMETIMES.Length; ++i)
                            FRAMETIMES2[i] = FRAMETIMES[i];

                        for (i = 1; i < FRAMETIMES2.Length; ++i)
                        {
                            float key = FRAMETIMES2[i];
                            int j;
                            for (j = i - 1; j >= 0 && FRAMETIMES2[j] > key; --j)
                                FRAMETIMES2[j + 1] = FRAMETIMES2[j];
                            FRAMETIMES2[j + 1] = key;
                        }

                        float medianFps = FRAMETIMES2[FRAMETIMES2.Length / 2];

                        // Quality changes only in player builds, only with the logic enabled, only
                        // outside running gameplay, and never on legacy devices.
                        if (!Application.isEditor && qualityChangeLogicEnabled)
                        {
                            if ((GameSceneManager.Active == null || (!GameSceneManager.GameStarted && !GameScene.InputBlocked)))
                            {
                                if (!GameSession.IsLegacyDevice())
                                {
                                    // A drop restarts sampling and extends the raise block. A
                                    // raise needs a median above upperBound with no block left,
                                    // and it also restarts sampling.
                                    if (medianFps < lowerBound)
                                    {
                                        QualitySettings.DecreaseLevel();

                                        FRAMES_SINCE_START = 0;
                                        increaseBlocked += increaseBlock;
                                        increaseBlock *= 2f;
                                    }
                                    else if (medianFps > upperBound && increaseBlocked <= 0f)
                                    {
                                        QualitySettings.IncreaseLevel();
                                        FRAMES_SINCE_START = 0;
                                    }
                                }
                            }
                        }
                    }

                    // The readout shows this interval's own value, not the smoothed averageFps.
                    if (mGuiText != null && mGuiText.enabled)
                    {
                        string text = string.Format("{0:F2} FPS", nFps);
                        mGuiText.text = text;

                        if (nFps < 10)
                            mGuiText.material.color = Color.red;
                        else if (nFps < 28)
                            mGuiText.material.color = Color.yellow;
                        else
                            mGuiText.material.color = Color.green;
                    }
                }

                // Any overshoot below zero is discarded rather than carried into the next
                // interval.
                timeleft = updateInterval;
                accum = 0.0f;
                frames = 0;
            }
    }
}
