/*
 * Runs the jump power-up: the action sets the player car spinning, and coins are awarded if the
 * car passes the car ahead in its lane and the spin ends without a crash. Update first sets
 * mCarPassed when the car's reach during a spin overlaps the next car's rear. It then pays out
 * once the spin stops or passes 180, and finally publishes spin progress through mCooldown.
 * DoAction starts a spin, resets the pass flag and hides the tooltip.
 */
using UnityEngine;
using UniRx;
using InControl;

public class PowerUpJump : MonoBehaviour, IPowerUp
{

    public string jumpSoundID;
    public CoinsEarnedEffect coinsEarnedEffect;
    public int jumpEarnAmount = 5;
    public string jumpEarnAudioId;

    private PlayerCar mPlayerCar;
    private bool mHandledGameStart = false;
    private bool mWasSpinning = false;
    private bool mCarPassed = false;
    private bool mTooltipShown = false;
    private int mCarJumps = 0;

    private ReactiveProperty<float> mCooldown = new ReactiveProperty<float>(1.0f);
    private static readonly string TooltipName = "JumpTooltip";

    public void AddToCar(Car c, PlayerCar p, Rigidbody r)
    {
        mPlayerCar = p;
        p.hasAction.Value = true;
    }


    /// <summary>
    /// With success false, as called from OnCrashed, the tooltip is removed without being recorded
    /// in PlayerPrefs.
    /// </summary>
    private void HideTooltip(bool success = true)
    {
        if (mTooltipShown)
        {
            if(success){
                PlayerPrefs.SetInt(TooltipName, 1);
            }

            Tooltip.DestroyTooltip();
            mTooltipShown = false;
        }
    }

    void Update()
    {
        if (mPlayerCar.car.spinning && !mCarPassed)
        {
            Car c = mPlayerCar.car;
            Lane lane = c.Autobahn.GetLane(c.Lane);
            if (lane != null)
            {
                float carRear = c.BahnPosition - c.length * 0.5f;
                var next = lane.GetNext(carRear);
                if(next != null){
                    // The reach runs from the car's rear to 1.5 lengths beyond it. A car of length
                    // 4 with its rear at 100 reaches 106, which passes a next car whose rear
                    // (Position minus half its Length) is below 106.
                    if(carRear + c.length*1.5f > next.Position-next.Length*0.5f){
                         mCarPassed = true;
                    }
               }
            }
            
        }


        // Pays out at most once per spin, because mWasSpinning is cleared whether or not coins
        // were given.
        if (!mPlayerCar.car.spinning || mPlayerCar.car.GetSpinningPos() > 180)
        {
            if (mWasSpinning)
            {
                if (!mPlayerCar.car.HasCrashed && mCarPassed)
                {
                    // Coins scale with CoinsFact: the default 5 with a factor of 2 gives 10.
                    int toAdd = jumpEarnAmount * mPlayerCar.CoinsFact;
                    mPlayerCar.coinsCollected += toAdd;
                    if (!string.IsNullOrEmpty(jumpEarnAudioId))
                    {
                        AudioController.Play(jumpEarnAudioId, transform.position, null);
                    }
                    if(coinsEarnedEffect != null){
                        var effect = PathologicalGames.PoolManager.Pools["Text"].Spawn(coinsEarnedEffect.transform, Vector3.zero, Quaternion.identity, CandyInGameUI.Instance.transform).GetComponent<CoinsEarnedEffect>();
                        effect.ShowEffect(toAdd);
                    }
                    mCarJumps++;
                }


                mWasSpinning = false;
            }
        }


        if ((Input.GetKeyDown(KeyCode.M) || (Input.GetKeyDown(KeyCode.UpArrow) || InputManager.ActiveDevice.GetControl(InControl.InputControlType.Action1).WasPressed || InputManager.ActiveDevice.GetControl(InControl.InputControlType.Action3).WasPressed) && GamePlatform.IsTV) && !GameSceneManager.Paused)
        {
            OnSwipeUp();
        }


        // Progress is the spin position divided by 360, or 1 when not spinning; a position of 90
        // gives 0.25.
        mCooldown.Value = !mPlayerCar.car.spinning ? 1 : mPlayerCar.car.GetSpinningPos() / 360.0f;
    }

    private void OnCrashed()
    {
        HideTooltip(false);
    }
    
    static float mMusicDieTime = 3.0f;

    void OnSwipeUp()
    {
        DoAction();
    }

    private void DoAction()
    {

        // Refused while already spinning, off the road, or crashed.
        if (mPlayerCar.car.spinning || mPlayerCar.car.Autobahn == null || mPlayerCar.car.HasCrashed)
            return;

        
        mPlayerCar.car.spinning = true;
        mWasSpinning = true;
        mCarPassed = false;

        AudioController.Play(jumpSoundID);
        HideTooltip(true);
    }

    public ReactiveProperty<float> GetCooldown()
    {
        return mCooldown;
    }

    public string GetName() {
        return "jump";
    }
}
