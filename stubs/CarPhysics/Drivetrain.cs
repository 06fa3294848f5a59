// Stand-in for the car physics package (Drivetrain, CarDynamics, Axles, Wheel): plain values, and
// a drivetrain that turns its inputs (throttle, brake, ignition, engine friction) into rpm, speed
// (velo, m/s) and FakeVeloKmh in the simplest way. It applies no forces and moves nothing: the
// host moves the vehicle.
using UnityEngine;

public class Drivetrain : MonoBehaviour {
    public float throttle;
    public float brake;
    public float rpm;
    public float minRPM = 800f;
    public float maxRPM = 3000f;
    public float velo;
    public float FakeVeloKmh;
    public float engineFrictionFactor = 0.25f;
    public bool ignition = true;
    public float acceleration = 2f;  // m/s² at full throttle
    public float deceleration = 8f;  // m/s² at full brake

    public void StartEngine() {
        ignition = true;
        rpm = minRPM;
    }

    /// <summary>Without ignition, or with the engine held by a high friction, the engine runs down and stops.</summary>
    void FixedUpdate() {
        float dt = Time.deltaTime;
        bool running = rpm >= minRPM && ignition && engineFrictionFactor < 1f;
        if (running) {
            rpm = minRPM + throttle * (maxRPM - minRPM);
            velo += throttle * acceleration * dt;
        }
        else {
            rpm = Mathf.MoveTowards(rpm, 0f, maxRPM * dt);
        }
        velo = Mathf.MoveTowards(velo, 0f, brake * deceleration * dt);
        FakeVeloKmh = velo * 3.6f;
    }
}

public class CarDynamics : MonoBehaviour {
    public Transform centerOfMass;
}

public class Axles : MonoBehaviour {
    public Wheel[] allWheels;
}

public class Wheel : MonoBehaviour {
    public float suspensionRate;
}
