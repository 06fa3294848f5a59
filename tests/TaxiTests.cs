/*
 * Tests of taxi missions in the open-world level. Start builds a BusLevel for the given mission
 * and passes road points 0 to 6 to reach the stand in cell 2. Stand finds a cell's stop area
 * through that cell's first road point. Doors places the taxi at an x offset from a stand's spawn
 * point, presses Space and runs the level, and PickUp and DropOff are fixed sequences of such
 * presses. Results are read from the current message, the list of messages seen, the score and the
 * player's XP.
 */
using UnityEngine;
using Xunit;

public class TaxiTests {
    BusLevel _level;
    TaxiInputManager _taxi;
    NPCMovement _customer;

    /// <summary>A taxi mission of one customer (or two) in the open world, driven to the pickup stand.</summary>
    void Start(int mission) {
        _level = new BusLevel("IW_World", 0, mission, 1);
        _taxi = (TaxiInputManager)_level.Bus;
        _level.Pass(0, 1, 2, 3, 4, 5, 6);
        _customer = Stand(2).Passenger.GetComponent<NPCMovement>();
    }

    static TaxiStopArea Stand(int cell) {
        // Road points are taken three per cell, so cell 2 is reached through Road[6], the last
        // point passed in Start.
        return Levels.Road[cell * 3].GetComponentInParent<IWCell>().GetComponentInChildren<TaxiStopArea>();
    }

    /// <summary>The taxi stands at the given distance from the stand and the player presses the door button.</summary>
    void Doors(TaxiStopArea stand, float distance, float seconds = 6f) {
        _taxi.transform.position = stand.SpawnPoint.position + new Vector3(distance, 0f, 0f);
        Host.PressKey(KeyCode.Space);
        _level.Run(seconds);
    }

    void PickUp(int cell = 2, float distance = 2f) {
        // The first press runs only 0.2 s, and the two that follow run the full 6 s default.
        Doors(Stand(cell), distance, 0.2f);
        Doors(Stand(cell), distance);
        Doors(Stand(cell), distance);
    }

    void DropOff(int cell) {
        Doors(Stand(cell), 0f);
        // The second press at the drop-off runs only 0.1 s.
        Doors(Stand(cell), 0f, 0.1f);
    }

    /// <summary>The taxi knocks the person out, and the player continues after the replay.</summary>
    void Hit(NPCMovement npc) {
        Host.Trigger(_level.Trigger, npc.HitTrigger, true);
        // 2.1 s lets the knockout replay run before the continue button is tapped.
        _level.Run(2.1f);
        Host.Tap(Levels.Manager.ReplayContinue);
    }

    [Fact]
    public void CustomerIsPickedUpAndDroppedOffThroughToMissionCompletion() {
        Start(0);
        Assert.Same(_taxi.transform, _customer.GetComponent<NPCCharacterLookAt>().LookAtTarget);
        Assert.True(_customer.Wave);
        Host.Trigger(_level.Trigger, Stand(2).GetComponent<Collider>(), true);
        Assert.Equal("Destination reached, open door!", _level.Message);
        Assert.False(_customer.Wave);
        // A nonzero speed, and then a distance of 7, are expected to refuse the doors, with "too
        // fast" and "too far" messages in that order.
        _level.Drivetrain.velo = 1f;
        Doors(Stand(2), 2f, 0.1f);
        _level.Drivetrain.velo = 0f;
        Doors(Stand(2), 7f, 0.1f);
        PickUp();
        // After pickup, the route display is expected to read 216m, and the passenger count to be
        // 1.
        Assert.Equal("216m", GameMenuHelper.Instance.RouteDistance.text);
        Assert.Equal(1, Levels.Manager.Stats.TaxiPassengers);

        _level.Pass(7, 8, 9, 10, 11, 12);
        Doors(Stand(4), 2f);
        Assert.Equal(Stand(4).SpawnPoint.position, _customer.transform.position);
        // The second press, run for 4 s, lets the customer walk out, complete the mission for 26
        // XP and return to Menu.
        Doors(Stand(4), 2f, 4f);
        Assert.Equal(new System.Collections.Generic.List<string> {
            "You are going too fast!", "You are too far!", "Please wait! Passengers are still moving!", "Doors are closed, you can start driving!",
            "Mission completed! +26 XP"
        }, _level.Seen);
        Assert.Equal("Menu", Host.Scene);
        Assert.Equal(26, LocalPlayer.Instance().XP);
    }

    [Fact]
    public void TwoCustomersAreServedInTurnEachDoorScoringBestAtThePassenger() {
        Start(1);
        Doors(Stand(2), 0f, 0.1f);
        Assert.Equal(3 + 8, _taxi.Score);  // the door score at the passenger, and the pickup
        Doors(Stand(2), 0f);
        Doors(Stand(2), 0f);
        _level.Pass(7, 8, 9, 10, 11, 12);
        DropOff(4);
        // Mission 1 has a second customer, so the first drop-off reports one more to serve, and
        // the test goes on to cells 6 and 8.
        Assert.Equal("1 more passanger to serve", _level.Message);
        _level.Pass(13, 14, 15, 16, 17, 18);
        PickUp(6, 0f);
        _level.Pass(19, 20, 21, 22, 23, 24);
        DropOff(8);
        Assert.StartsWith("Mission completed!", _level.Message);
    }

    [Fact]
    public void KnockedOutClientEndsTheMissionFailedWhenItHadToFinishWithoutDeaths() {
        Start(0);
        // With ReachFinish cleared, knocking out the client is expected to fail the mission within
        // 4.5 s.
        _level.Local.ActiveMission.ReachFinish = false;
        Hit(_customer);
        Assert.False(_customer.gameObject.activeSelf);
        _level.Run(4.5f);
        Assert.Contains("You knocked out your client", _level.Seen);
        Assert.StartsWith("Mission failed!", _level.Message);
    }

    [Fact]
    public void KnockedOutClientLeavesTheOthersToServeButABystanderChangesNothing() {
        Start(1);
        // A bystander copied from the cell-4 stand's passengers is hit at the origin; the customer
        // must stay active.
        Hit(Object.Instantiate(Stand(4).Passengers[0], Vector3.zero, Quaternion.identity).GetComponent<NPCMovement>());
        Assert.True(_customer.gameObject.activeSelf);
        Hit(_customer);
        _level.Run(4.5f);
        Assert.Equal("1 more passanger to serve", _level.Message);
    }

    [Fact]
    public void HardStopThrowsTheCustomerHigherInACabrioButSpeedingUpDoesNot() {
        Start(0);
        PickUp();
        Rigidbody hips = GameManager.FindChildTransform("Hips", _customer.transform).GetComponent<Rigidbody>();
        _level.Drivetrain.velo = 20f;
        _level.Run(1f);
        // At a steady speed, the customer's hips are expected to gain no velocity.
        Assert.Equal(Vector3.zero, hips.velocity);

        Host.Press(((TiltPlayerInput)Levels.Manager.PlayerInput).AccelObject, true);
        _level.Run(6f);
        // Accelerating and then stopping at once is expected to hurt the passenger and throw the
        // hips 0.2 up, to 3 places, and forward.
        _level.Drivetrain.velo = 0f;
        _level.Run(0.1f);
        Assert.Contains("发生危险情况，乘客受伤了！", _level.Seen);
        Assert.Equal(0.2f, hips.velocity.y, 3);
        Assert.True(hips.velocity.z > 0f);

        _level.Run(2.1f);
        Host.Tap(Levels.Manager.ReplayContinue);
        _taxi.Cabrio = true;
        Vector3 before = hips.velocity;
        _level.Run(6f);
        _level.Drivetrain.velo = 0f;
        _level.Run(0.1f);
        // In a cabrio, the same hard stop is expected to add at least 1.5 to the upward velocity.
        Assert.True(hips.velocity.y - before.y >= 1.5f);
    }
}
