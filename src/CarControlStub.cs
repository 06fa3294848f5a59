/// <summary>
/// Plain holder for car control inputs and their brake and steering limits.
/// </summary>
public class CarControlStub {
    public float steerInput = 0.0f;
    public int gearInput = 0;
    public float motorInput = 0.0f;
    public float brakeInput = 0.0f;

    public float brakeMax = 0.0f;
    public float steerMax = 0.0f;
}
