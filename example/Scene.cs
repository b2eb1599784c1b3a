/*
 * Builds the input control, the MQTT controller, the camera, a test object and an exit handler as
 * game objects, and links them through their public fields. The MQTT controller holds references
 * back to the input control's object and script, and the camera targets the base object. Every
 * input field is also stored by name in fields, which the program and the tests type into.
 * ToString returns one line with the base yaw, the joint targets, the light colours, round_Text,
 * the camera and the test object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//builds in code the scene that the Unity editor held, and shows what its screen shows
public class Scene
{
    public InputControl inputControl;
    public MqttController mqttController;
    public cameraMove cameraMove;
    public RotatingTestObject testObject;
    public ExitHandler exitHandler;
    public readonly Dictionary<string, InputField> fields = new();

    //a fresh scene, after its first frame
    public static Scene Build()
    {
        // Each AddComponent below registers its behaviour in the static player loop, so without
        // this clear the behaviours of an earlier scene would keep running alongside the new ones.
        PlayerLoop.Clear();
        Scene scene = new Scene();
        GameObject baseAngle = new GameObject("BaseAngle");
        GameObject control = new GameObject("InputControl");
        InputControl input = scene.inputControl = control.AddComponent<InputControl>();
        input.my_BaseAngle = baseAngle;
        input.joint = new[] { Add<HingeJoint>("joint0"), Add<HingeJoint>("joint1") };
        input.my_InputField_X = scene.Field("my_InputField_X");
        input.my_InputField_Y = scene.Field("my_InputField_Y");
        input.my_InputField_Z = scene.Field("my_InputField_Z");
        input.my_InputField_X_position = scene.Field("my_InputField_X_position");
        input.my_InputField_Y_position = scene.Field("my_InputField_Y_position");
        input.my_InputField_Z_position = scene.Field("my_InputField_Z_position");
        input.round_Text = Add<Text>("round_Text");

        MqttController mqtt = scene.mqttController = Add<MqttController>("MqttController");
        input.mqtt_message = mqtt;
        mqtt.ipInput = scene.Field("ipInput");
        mqtt.topic = scene.Field("topic");
        mqtt.ClientId = scene.Field("ClientId");
        mqtt.link_netlight = Add<Image>("link_netlight");
        // The starting pair, link red and over green, is what the tests expect after a failed or
        // closed connection.
        mqtt.link_netlight.color = Color.red;
        mqtt.over_netlight = Add<Image>("over_netlight");
        mqtt.over_netlight.color = Color.green;
        mqtt.inputControl = control;
        mqtt.script = input;

        scene.cameraMove = Add<cameraMove>("Main Camera");
        scene.cameraMove.transform.position = new Vector3(0, 200, -400);
        scene.cameraMove.my_target = baseAngle;
        scene.testObject = Add<RotatingTestObject>("TestObject");
        scene.exitHandler = Add<ExitHandler>("ExitHandler");
        // This one frame runs every Start before the scene is returned.
        PlayerLoop.Frame();
        return scene;
    }

    static T Add<T>(string name) where T : Component, new() => new GameObject(name).AddComponent<T>();

    /// <summary>
    /// A second field with the same name replaces the dictionary entry instead of throwing.
    /// </summary>
    InputField Field(string name) => fields[name] = Add<InputField>(name);

    public override string ToString()
    {
        HingeJoint[] joint = inputControl.joint;
        Transform camera = cameraMove.transform;
        return $"base {inputControl.my_BaseAngle.transform.eulerAngles.y:0.00}  joints {joint[0].spring.targetPosition:0.00} {joint[1].spring.targetPosition:0.00}"
            + $"  link {Name(mqttController.link_netlight.color)} over {Name(mqttController.over_netlight.color)}  round_Text \"{inputControl.round_Text.text}\""
            + $"  camera {camera.position} distance {(camera.position - cameraMove.my_target.transform.position).magnitude:0.00}"
            + $"  test object {testObject.transform.eulerAngles.y:0.00}";
    }

    /// <summary>
    /// Colours other than exact red or green are printed with the record's own ToString.
    /// </summary>
    static string Name(Color color) => color == Color.green ? "green" : color == Color.red ? "red" : color.ToString();
}
