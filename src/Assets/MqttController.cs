/*
 * Connects to an MQTT broker through HslCommunication, subscribes to one topic, and turns each
 * received payload into a point move on InputControl. The handler stores the text, checks for
 * "home", extracts the first three numbers, and calls position_diaoyong then
 * CalculateFromPosition; Update then schedules InputControl.Second once per handled message. It
 * also publishes the typed point as "p(x,y,z);" and a plain "home". ip_structure has to run first,
 * since it creates the client the other methods use.
 */
using UnityEngine;
using HslCommunication.MQTT;
using System;
using UnityEngine.UI;
using System.Text.RegularExpressions;

public class MqttController : MonoBehaviour
{
    //需要引用MQTT类
    MqttClient MymqttClient;

    public InputField ipInput;//mqtt服务器的ip地址
    public InputField topic;//mqtt发布的主题


    public InputField ClientId;//自定义的mqtt名称

    public Image link_netlight;//红色灭灯表示没连接但绿色亮灯为连接上
    public Image over_netlight;

    /// <summary>
    /// Last payload decoded as UTF-8; InputControl.Get_home reads it.
    /// </summary>
    public string text;//mqtt储存的信息

    public string cunzhi;//保存mqtt中的坐标值

    //储存从字符串中获得的字符传化成的坐标值
    public float message_x;
    public float message_y;
    public float message_z;

    public GameObject inputControl;//发送MQTT的脚本，要复制坐标信息
    public InputControl script;//接受MQTT到InputControl脚本

    string p_x;
    string p_y;
    string p_z;

    string p_message;
    /// <summary>
    /// Count of handled coordinate messages still waiting for their Second call.
    /// </summary>
    int pending_second = 0;

    bool hasCoordinates;//最近一次提取是否得到完整的坐标值

    //此处为判断字符串是否正确输出延迟给字符串补给旧参数保存时间（注意延迟格式与MQTT中函数延迟有不同）

    private void Update()
    {
        //若字符串匹配，在调用字符的下一帧0.5秒后才执行replacement代码块，使电机动作完成后旧坐标才被补给
        if (pending_second > 0)
        {
            // One pending message is served per frame; Second runs on the InputControl 0.5 s
            // later, after the move has had time to play.
            script.Invoke("Second", 0.5f);//执行冲动InputControl的替换接口Second
            pending_second--;
        }
    }

    public void ip_structure()//根据输入创建连接
    {
        MymqttClient = new MqttClient(new MqttConnectionOptions()
        {
            ClientId = ClientId.text,
            IpAddress = ipInput.text,
        });
        // Empty fields are only logged; connecting and subscribing are still attempted with the
        // client built above.
        if (ipInput.text == "" || topic.text == "" || ClientId.text == "")
        {
            Debug.Log("请填写完所有参数");
        }
        if (MymqttClient.ConnectServer().IsSuccess)//判断连接情况
        {
            Debug.Log("连接成功！");
            link_netlight.color = Color.green;
            over_netlight.color = Color.red;
        }
        else
        {
            Debug.Log("连接失败！");
        }

        if (MymqttClient.SubscribeMessage(topic.text).IsSuccess)//判断订阅情况
        {
            Debug.Log("订阅成功！");
        }
        else
        {
            Debug.Log("订阅失败！");
        }
        // Attaches the receive handler to the client just created.
        holdmessage();//执行调取信息函数
    }
    public void close_connect()//退出服务器
    {
        MymqttClient.ConnectClose();
        Debug.Log("连接断开");
        link_netlight.color = Color.red;
        over_netlight.color = Color.green;
    }
    /*订阅者函数，所有方法都写在里面正则化调用在该函数中*/
    public void holdmessage()
    {
        MymqttClient.OnMqttMessageReceived += (MqttClient client, string topic, byte[] payload) =>
        {
            //将订阅信息转化为字符串
            text = System.Text.Encoding.UTF8.GetString(payload);
            script.Get_home();//收到home时使孪生体复位
            Debug.Log("Time:" + DateTime.Now.ToString());
            Debug.Log("Topic:" + topic);//将订阅的话题打印出来
            Debug.Log(text);//将数据信息打印出来
            //字符串匹配，并获得数字
            tiquzifuchuan();
            // Payloads without three numbers, such as "home", which has no digits, stop here after
            // the home check.
            if (!hasCoordinates)
            {
                return;
            }
            //提取字符串后计时开始
            script.position_diaoyong();//调用接口中计算zuobiao的函数
            script.CalculateFromPosition();
            pending_second++;//对字符串匹配换计算后电机的动作情况设置延迟，让高一帧进行calculate
            // A coordinate message also ends reset mode.
            if(script.isReset == true)
            {
                script.isReset = false;
            }
            Debug.Log("fangfa");
            Debug.Log("已调用second");
        };
    }

    /*字符匹配的程序，提取出X，Y，Z的值分别储存起来*/
    //常量（正则化的表达式）
    string r = @"-?[0-9]+(\.[0-9]+)?";//只要数字的表达式
    /// <summary>
    /// Takes the first three matches of r (optional minus, digits, optional fraction), e.g.
    /// "p(1.5,-2,3);" yields 1.5, -2 and 3; further numbers are ignored, and fewer than three leave
    /// hasCoordinates false.
    /// </summary>
    public void tiquzifuchuan()//data匹配并输出结果至里面
    {
        //正则解析文本信息
        Regex reg = new Regex(r, RegexOptions.Singleline | RegexOptions.IgnoreCase, TimeSpan.FromSeconds(2));
        hasCoordinates = false;
        //获得正则匹配结果
        MatchCollection mc = reg.Matches(text);
        if (mc.Count < 3)
        {
            Debug.Log("坐标数据不完整");
            return;
        }

        string[] data = new string[mc.Count];//存储解析数字的字符串数组
        int k = 0;//循环判断
        foreach (Match item in mc)//输出匹配到的所有部分
        {
            data[k] = item.Groups[0].Value;//将匹配到的内容放入数组
            k++;
        }
        //将字符转变成数据类型的数值，方便计算
        float px, py, pz;
        // A failed parse leaves message_x, message_y and message_z at their previous values.
        if (!float.TryParse(data[0], out px) || !float.TryParse(data[1], out py) || !float.TryParse(data[2], out pz))
        {
            Debug.Log("坐标数据格式错误");
            return;
        }
        message_x = px;
        message_y = py;
        message_z = pz;
        hasCoordinates = true;
        Debug.Log(data[0] + data[1] + data[2]);
    }

    /*MQTT的客户端调用函数*/
    public void send_message()
    {
        // Connection state is judged by the link light colour, which ip_structure sets green only
        // after a successful connect.
        if(link_netlight.color == Color.green)
        {
            p_x = inputControl.GetComponent<InputControl>().my_InputField_X_position.text;
            p_y = inputControl.GetComponent<InputControl>().my_InputField_Y_position.text;
            p_z = inputControl.GetComponent<InputControl>().my_InputField_Z_position.text;
            // Uses the same p(x,y,z); layout that tiquzifuchuan parses back.
            p_message = "p(" + p_x + "," + p_y + "," + p_z + ");";
            if (MymqttClient.PublishMessage(new MqttApplicationMessage()
            {
                Topic = topic.text,
                QualityOfServiceLevel = MqttQualityOfServiceLevel.AtMostOnce,
                Payload = System.Text.Encoding.UTF8.GetBytes(p_message)
            }).IsSuccess)
            {
                Debug.Log("发布成功");
            }
            else
            {
                Debug.Log("发布失败");
            }
        }
        
    }

    /*使零点可以直接动作的接口*/
    public void home()
    {
        // Before ip_structure has run the client is null; the NullReferenceException is caught and
        // logged.
        try
        {
            MymqttClient.PublishMessage(new MqttApplicationMessage()
            {
                Topic = topic.text,
                QualityOfServiceLevel = MqttQualityOfServiceLevel.AtMostOnce,
                Payload = System.Text.Encoding.UTF8.GetBytes("home")
            });
        }
        catch (NullReferenceException)
        {
            Debug.Log("您未联网");
        }

    }
}
