using System;
using System.Diagnostics;
using System.Threading;
using HslCommunication.MQTT;
using UnityEngine;
using Xunit;

//the stand-in's state is static
[assembly: CollectionBehavior(DisableTestParallelization = true)]

//one test a job of DESIGN.md, through the scene that the example builds; MQTT needs the broker on 127.0.0.1:1883
public class JobTests
{
    /// <summary>
    /// The exact text round_Text must show for an out-of-range point; an in-range point leaves it
    /// empty.
    /// </summary>
    const string outOfRange = "该点不在运动范围内!";
    readonly Scene scene = Scene.Build();
    InputControl input => scene.inputControl;
    MqttController mqtt => scene.mqttController;
    float Base => input.my_BaseAngle.transform.eulerAngles.y;

    float Joint(int i) => input.joint[i].spring.targetPosition;

    void AssertArmAt(double joint0, double joint1, double baseAngle)
    {
        Assert.Equal(joint0, Joint(0), 0.01);
        Assert.Equal(joint1, Joint(1), 0.01);
        Assert.Equal(baseAngle, Base, 0.01);
    }

    void Type(string field, string text) => scene.fields[field].text = text;

    void Point(string x, string y, string z)
    {
        Type("my_InputField_X_position", x);
        Type("my_InputField_Y_position", y);
        Type("my_InputField_Z_position", z);
    }

    string Connect(string address = "127.0.0.1")
    {
        string topic = "twin-test/" + Guid.NewGuid();
        Type("ipInput", address);
        Type("topic", topic);
        Type("ClientId", Guid.NewGuid().ToString());
        mqtt.ip_structure();
        return topic;
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            PlayerLoop.Frame();
        }
    }

    //runs the player loop in real time, as MQTT messages arrive
    static void WaitFor(Func<bool> done)
    {
        Stopwatch clock = Stopwatch.StartNew();
        // Stops after five seconds of real time, and the final assert then fails the test.
        while (!done() && clock.Elapsed.TotalSeconds < 5)
        {
            PlayerLoop.Frame();
            Thread.Sleep(20);
        }
        Assert.True(done());
    }

    [Fact]
    public void ManualControlTurnsJointsAndBaseByTypedAngles()
    {
        Type("my_InputField_X", "10");
        Type("my_InputField_Y", "5");
        input.OnstartSetposition();
        // Z is still empty, so the test expects this call to change no joint: the targets read
        // here must stay the same for 100 frames.
        float joint0 = Joint(0), joint1 = Joint(1);
        Frames(100);
        AssertArmAt(joint0, joint1, 0);

        Type("my_InputField_Z", "30");
        input.OnstartSetposition();
        Frames(1000);
        // 330 is -30 read back in [0, 360), so a Z of 30 is expected to turn the base to -30
        // degrees.
        AssertArmAt(joint0 + 10, joint1 + 5, 330);
    }

    [Fact]
    public void ResetBringsJointsToRestAndBaseToZero()
    {
        Type("my_InputField_X", "10");
        Type("my_InputField_Y", "5");
        Type("my_InputField_Z", "30");
        input.OnstartSetposition();
        Frames(200);
        input.OnReset();
        Frames(1000);
        // The rest targets are -27 and -14 whatever was typed before; the base is compared as a
        // rotation, not as an angle.
        Assert.Equal(-27, Joint(0), 0.01);
        Assert.Equal(-14, Joint(1), 0.01);
        Assert.True(input.my_BaseAngle.transform.rotation == Quaternion.Euler(Vector3.zero));
    }

    [Fact]
    public void PointInRangeMovesToComputedAnglesAndOutOfRangeMovesNothing()
    {
        // 300 along X is beyond reach, so the message must appear and the arm must not move.
        Point("300", "0", "0");
        input.OnToPosition();
        Assert.Equal(outOfRange, input.round_Text.text);
        float joint0 = Joint(0), joint1 = Joint(1);
        Frames(100);
        AssertArmAt(joint0, joint1, 0);

        Point("100", "80", "20");
        input.OnToPosition();
        Assert.Equal("", input.round_Text.text);
        Frames(1500);
        // 11.31 is atan(20 / 100) in degrees, so the base yaw follows from X and Z; the joint
        // changes are offsets from the targets read before the first call.
        AssertArmAt(joint0 + 41.603, joint1 + 44.204, 11.31);

        //a new point before the last move has settled: the arm still lands on it
        Point("120", "0", "0");
        input.OnToPosition();
        Frames(100);
        Point("100", "80", "20");
        // This second point replaces the first one while the arm is still moving toward it.
        input.OnToPosition();
        Frames(1500);
        AssertArmAt(joint0 + 41.603, joint1 + 44.204, 11.31);
    }

    [Fact]
    public void MotionRangeHoldsInEachPlane()
    {
        // Each row states whether round_Text must end empty or must show the out-of-range message.
        var points = new (string x, string y, string z, bool inRange)[]
        {
            ("25", "130", "0", true), ("25", "100", "0", false),
            ("50", "100", "0", true), ("50", "30", "0", false), ("30", "80", "40", true),
            ("75", "0", "0", true), ("75", "200", "0", false),
            ("120", "0", "0", true), ("120", "180", "0", false),
            ("200", "50", "0", true), ("200", "150", "0", false),
            ("10", "130", "0", false), ("230", "0", "0", false),
        };
        foreach (var point in points)
        {
            Point(point.x, point.y, point.z);
            // Set to null first so that a call which writes nothing fails the check instead of
            // passing on the previous row's text.
            input.round_Text.text = null;
            input.OnToPosition();
            Assert.True((point.inRange ? "" : outOfRange) == input.round_Text.text, point.ToString());
        }
    }

    [Fact]
    public void ConnectTurnsLinkLightGreenAndFailureLeavesTheLights()
    {
        // An empty address cannot connect, so the lights must stay red and green.
        Connect("");
        Assert.Equal((Color.red, Color.green), (mqtt.link_netlight.color, mqtt.over_netlight.color));
        Connect();
        Assert.Equal((Color.green, Color.red), (mqtt.link_netlight.color, mqtt.over_netlight.color));
    }

    [Fact]
    public void CloseConnectTurnsTheLightsBack()
    {
        Connect();
        mqtt.close_connect();
        Assert.Equal((Color.red, Color.green), (mqtt.link_netlight.color, mqtt.over_netlight.color));
    }

    [Fact]
    public void ReceivedPointMovesTheTwinAndIncompleteOneNothing()
    {
        // These frames let the joints reach rest at -27 and -14, which the final AssertArmAt adds
        // its offsets to.
        Frames(1000);
        string topic = Connect();
        MqttClient arm = new MqttClient(new MqttConnectionOptions { ClientId = Guid.NewGuid().ToString(), IpAddress = "127.0.0.1" });
        Assert.True(arm.ConnectServer().IsSuccess);
        void Publish(string message) => Assert.True(arm.PublishMessage(new MqttApplicationMessage { Topic = topic, Payload = System.Text.Encoding.UTF8.GetBytes(message) }).IsSuccess);
        // A point with only two numbers is incomplete, so once it has arrived isPosition must
        // still be false.
        Publish("p(1,2);");
        WaitFor(() => mqtt.text == "p(1,2);");
        Thread.Sleep(200);//the handler goes on after it sets text
        Assert.False(input.isPosition);

        //a negative, decimal point twice before a frame, then once more before the arm has settled
        Publish("p(-100,80,-20);");
        Publish("p(-100,80,-20.0);");
        // SpinUntil waits without running frames, so both messages arrive before the next frame.
        Assert.True(SpinWait.SpinUntil(() => mqtt.text == "p(-100,80,-20.0);", 5000));
        Thread.Sleep(200);
        Assert.True(input.isPosition);
        Frames(100);
        Publish("p(-100.0,80,-20);");
        WaitFor(() => mqtt.text == "p(-100.0,80,-20);");
        Thread.Sleep(200);
        Frames(250);
        // Checked partway through the move, while the base is still turning toward its target.
        Assert.True(Base < 192, "turned back as if past 360 degrees: " + Base);
        Frames(1250);
        // 191.31 is 180 + 11.31: negating both X and Z points the base the opposite way.
        AssertArmAt(-27 + 41.603, -14 + 44.204, 191.31);
    }

    [Fact]
    public void SendPublishesThePositionFieldsOnlyWhileConnected()
    {
        Point("100", "80", "20");
        // This send comes before any connection and must not throw.
        mqtt.send_message();
        Connect();
        mqtt.send_message();
        // The controller receives on the topic it publishes to, so its own message comes back into
        // text.
        WaitFor(() => mqtt.text == "p(100,80,20);");
    }

    [Fact]
    public void HomeComesBackAndSetsTheTwinResetting()
    {
        // Calling home before connecting must not throw either.
        mqtt.home();
        Connect();
        Point("100", "80", "20");
        input.OnToPosition();
        Frames(1500);
        mqtt.home();
        // The home message comes back through the broker and sets isReset; after that the arm must
        // end at rest with the base at 0.
        WaitFor(() => input.isReset);
        Frames(1500);
        AssertArmAt(-27, -14, 0);
    }

    [Fact]
    public void DragOrbitsTheCameraAndScrollChangesItsDistance()
    {
        Transform camera = scene.cameraMove.transform;
        Vector3 target = scene.cameraMove.my_target.transform.position;
        float distance = (camera.position - target).magnitude;
        Input.SetMouseButton(1, true);
        Input.SetAxis("Mouse X", 10);
        PlayerLoop.Frame();
        Input.SetMouseButton(1, false);
        Frames(2);
        // (0, 200, -400) turned 20 degrees about the vertical axis through the target at the
        // origin gives x = -400·sin 20° = -136.81 and z = -400·cos 20° = -375.88, so a Mouse X of
        // 10 means 20 degrees; the values are compared as two-decimal strings.
        Assert.Equal(new Vector3(-136.81f, 200, -375.88f).ToString(), camera.position.ToString());

        Input.SetAxis("Mouse ScrollWheel", 5);
        PlayerLoop.Frame();
        // Orbiting keeps the distance, so the distance measured before the drag still holds, and a
        // scroll of 5 must bring the camera 10 closer.
        Assert.Equal(distance - 10, (camera.position - target).magnitude, 0.01);
    }

    [Fact]
    public void TestObjectTurnsTowardsItsAngle()
    {
        Frames(1000);
        Assert.Equal(200, scene.testObject.transform.eulerAngles.y, 0.01);
    }

    [Fact]
    public void ExitQuitsTheApplication()
    {
        bool quit = false;
        Action onQuit = () => quit = true;
        Application.quitting += onQuit;
        scene.exitHandler.Exit();
        // Removed again because the event is static and would otherwise outlive this test.
        Application.quitting -= onQuit;
        Assert.True(quit);
    }
}
