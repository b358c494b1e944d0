/*
 * Runs the magnet power-up for the active player car, acting every frame on the next car in each
 * lane. On lanes 1 to 3, a non-truck car less than 25 ahead in the player's lane is pulled back
 * toward the player by matching speeds, and other nearby cars brake. On lanes -3 to -1, cars
 * within 120 brake, and those within 25, trucks and pickups excepted, are crashed and thrown with
 * impulses and damage. GetCooldown returns null.
 */
using UnityEngine;
using System;
using UniRx;

public class PowerUpMagnet : MonoBehaviour, IPowerUp
{
    private PlayerCar mPlayerCar;

    public void AddToCar(Car c, PlayerCar p, Rigidbody r)
    {
        mPlayerCar = p;
    }
    
    void Update()
    {
        // Acts only while its player car is the active one.
        if (PlayerCar.active != null && PlayerCar.active == mPlayerCar)
        {
            Car c = mPlayerCar.car;
            // The car's lane plus ChangingLane, so during a lane change this is the lane being
            // moved into.
            int myLane = c.Lane + c.ChangingLane;
            if (!c.HasCrashed && c.Autobahn != null)
            {
                if (c.Lane >= 0)
                {
                    for (int lane = 1; lane <= 3; ++lane)
                    {
                        Car nextCar = c.Autobahn.GetLane(lane).GetNextCar(c.BahnPosition);
                        if(nextCar == null)
                        {
                            continue;
                        }
                       
                        // The gap runs from the player's BahnPosition plus its full length to the
                        // next car's rear. A next car at 130 with length 4 and a player at 100
                        // with length 4 give 128 - 104 = 24.
                        float distance = (nextCar.BahnPosition - nextCar.length * 0.5f) - (c.BahnPosition + c.length);
                        if (nextCar != null && distance < 25 && !nextCar.HasCrashed)
                        {
                            if (nextCar.Lane == myLane && nextCar.GetComponent<Truck>() == null)
                            {
                                nextCar.Hunt();
                                // The target speed goes from 5% above the player's speed at a gap
                                // of 5 or less to the car's initialSpeed at a gap of 25 or more;
                                // at 15 it is halfway. The car's speed then eases toward it at a
                                // factor of 3 per second.
                                float speed = Mathf.Lerp(c.speed * 1.05f, nextCar.initialSpeed, Mathf.Clamp01((distance - 5)/ 20.0f));
                                nextCar.speed = Mathf.Lerp(nextCar.speed, speed, Time.deltaTime * 3.0f);
                            }
                            else
                            {
                                nextCar.Brake();
                            }
                        }

                    }
                }
                else
                {

                    for (int lane = -3; lane < 0; ++lane )
                    {
                        Car nextCar = c.Autobahn.GetLane(lane).GetNextCar(c.BahnPosition);
                        if (nextCar != null && nextCar.BahnPosition - nextCar.length * 0.5f < c.BahnPosition + c.length + 120.0f && !nextCar.HasCrashed)
                        {
                            nextCar.Brake();
                        }
                        if (nextCar != null && nextCar.BahnPosition - nextCar.length * 0.5f < c.BahnPosition + c.length + 25.0f && !nextCar.HasCrashed && nextCar.GetComponent<Truck>() == null && nextCar.GetComponent<Pickup>() == null)
                        {
                            // A crash happens only when neither car's road part is open, or when
                            // the player is in lane -2 or -3.
                            if (!nextCar.AutobahnPart.isOpen && !c.AutobahnPart.isOpen || myLane < -1)
                            {
                                // The direction multiplier is random in 0.5 to 1.5. For a lane -2
                                // car it flips sign when lane -3 has a car within 50 either side,
                                // or when the player is in lane -1. Lane -3 cars are pushed with
                                // the opposite sign to the others.
                                float multip = UnityEngine.Random.Range(0.5f, 1.5f);
                                if(nextCar.Lane == -2)
                                {
                                    if(c.Autobahn.GetLane(-3).HasCarInRange(nextCar.BahnPosition - 50.0f, nextCar.BahnPosition + 50.0f) || myLane == -1)
                                    {
                                        multip = -multip;
                                    } 
                                }
                                nextCar.Crash(0.0f, false); 
                                nextCar.SteerTo(lane != -3 ? -multip : multip);
                                // The sideways impulse is 1000 along the horizontal perpendicular
                                // to the line from this object to the car. An upward 3000, a
                                // torque and a random damage amount follow.
                                Vector3 cross = Vector3.Cross(nextCar.meshTransform.position - transform.position, new Vector3(0, 1, 0));
                                cross.Normalize();
                                cross *= 1000;
                                nextCar.Rigidbodies[0].AddForce(lane != -3 ? -cross : cross, ForceMode.Impulse);
                                nextCar.Rigidbodies[0].AddForce(new Vector3(0, 1, 0) * 3000, ForceMode.Impulse);
                                nextCar.Rigidbodies[0].AddTorque(lane != -3 ? (nextCar.transform.position - transform.position) * 5000 : (nextCar.transform.position - transform.position) * -5000, ForceMode.Impulse);
                                nextCar.ApplyDamageForBody(UnityEngine.Random.Range(18800.0f, 60000.0f), nextCar.Rigidbodies[0]);                                
                            }
                        }
                    }
                }
            }
        }
    }


    public ReactiveProperty<float> GetCooldown()
    {
        return null;
    }

    public string GetName() {
        return "magnet";
    }
}
