/*
 * Drives a benchmark run from inspector values. On Awake it passes the traffic flag to the
 * camera's autobahn. Every frame it reapplies the time scale (zero when frozen) and the LOD bias,
 * so inspector edits take effect while running. Once the autobahn reports ready, it sums the road
 * length of every world tile into maxBahnPosition.
 */
using System.Linq;
using UniRx;
using UnityEngine;

public class BenchmarkControl : MonoBehaviour
{
    public AutobahnCamera autobahnCamera;

    [Range(0f, 25f)]
    public float timeScale = 10f;
    [Range(0f, 1f)]
    public float lodBias = 1f;

    [Range(0f, 0.2f)]
    public float largeDecoCulling = 0.01f;
    [Range(0f, 0.2f)]
    public float smallDecoCulling = 0.02f;

    public bool quitAfterCycle;
    public bool freezeTime;
    public bool spawnTraffic;
    public bool overwriteCulling;

    /// <summary>
    /// Stays at float.MaxValue until the autobahn's ready callback replaces it with the summed road
    /// length of all tiles.
    /// </summary>
    private float maxBahnPosition = float.MaxValue;
    private float _largeDecoCulling;
    private float _smallDecoCulling;

    private void Awake()
    {
        if (autobahnCamera != null)
        {
            autobahnCamera.autobahn.spawnTraffic = spawnTraffic;
        }
    }

    private void Start()
    {
        Time.timeScale = freezeTime ? 0 : timeScale;

        if (autobahnCamera != null)
        {
            autobahnCamera.autobahn.OnReady.Subscribe(autobahn =>
            {
                var sum = autobahn
                    .worldTiles
                    .Select(tile => tile.tileInfo.roadLength)
                    .Sum();
                maxBahnPosition = sum;
            });
        }
    }

    private void Update()
    {
        Time.timeScale = freezeTime ? 0 : timeScale;

        QualitySettings.lodBias = lodBias;
    }
}
