/*
 * Drives a two-hinge arm on a rotating base in three modes, chosen by the flags isDown, isReset
 * and isPosition, which the UI handlers and MqttController set and FixedUpdate reads every physics
 * step. Direct mode adds typed offsets to the hinge spring targets and a typed yaw to the base.
 * Reset eases everything to a fixed pose. Point mode turns a target coordinate into joint and yaw
 * increments relative to the last reached point. Second must then fold those increments into the
 * stored bases so the new point becomes the reference, and acculate_angle sums base yaw so whole
 * turns can be unwound.
 */
using UnityEngine;
using System;
using HslCommunication.MQTT;
using UnityEngine.UI;

public class InputControl : MonoBehaviour
{
    /// <summary>
    /// 控制界面上的输入框的输出
    /// </summary>
    [Tooltip("Port name with which the SerialPort object will be created.")]
    public InputField my_InputField_X;
    public InputField my_InputField_Y;
    public InputField my_InputField_Z;
    public InputField my_InputField_X_position;
    public InputField my_InputField_Y_position;
    public InputField my_InputField_Z_position;
    public Text round_Text;

    public GameObject my_BaseAngle;
    bool reback = true;//判断某一点位置后是否需要旋转回进入到运动空间

    float base_date;//控制底座继续转动的值
    float base_date_x;//控制X轴转动的值
    float base_date_y;//控制Y轴转动的值

    private bool isDown;//判断控制情况
    public bool isReset;//判断复位情况
    public bool isPosition;//判断点位的情况
    public bool issend;//判断是否是发送过来的值
    float base_date_z_position;//控制点位坐标转动的值
    float base_date_x_position;//控制X坐标轴转动的值
    float base_date_y_position;//控制Y坐标轴转动的值
    /// <summary>
    /// The reference point for point moves starts here, with z at 0. Reset restores these same
    /// values, and Second replaces them after each point move.
    /// </summary>
    float base_date_x0_position = 20.95f;//控制X坐标轴转动的值初始化
    float base_date_y0_position = 132.52f;//控制Y坐标轴转动的值初始化
    float base_date_z0_position;//控制Z坐标轴转动的值初始化

    double x_difference;//计算当坐标移动后的角度变化
    double y_difference;//计算当坐标移动后的角度变化
    double x_old;//计算之前坐标X轴的值
    double y_old;//计算之前坐标Y轴的值

    //储存两个电机的参数
    public JointSpring[] jointspring = new JointSpring[2];
    public HingeJoint[] joint;

    float x_temp;//维护储存储存当前电机X轴上的目标值
    float y_temp;//维护储存储存当前电机Y轴上的目标值
    Quaternion z_temp;//维护储存储存当前电机Z轴上的目标值

    float x_temp_position;//储存进行点位运动之前X轴上的目标值
    float y_temp_position;//储存进行点位运动之前Y轴上的目标值
    Quaternion z_temp_position;//储存进行点位运动之前Z轴上的目标值

    public float spring = 10000000;
    public float damping = 30000000;

    /*此处计算运动时使用*/
    double x;//电机运动分量
    double y;
    double z;

    public MqttController mqtt_message;
    Quaternion base_rotation;

    /// <summary>
    /// Set to 1 by checkMotionRange, which never clears it; callers bring it back to 0 before or
    /// after a check.
    /// </summary>
    int inbounds;//判断点是否在运动范围内，在范围内为1

    float direction;//判断基点向量方向
    double z_direction;//旋转方向

    /// <summary>
    /// Running sum, in degrees, of every base yaw increment from Position_calculate; OnReset clears
    /// it, and it moves back by 360 when a whole turn is unwound.
    /// </summary>
    double acculate_angle;//底座累积角度

    double ROUND_ANGLE = 360;//整定角度

    int sign;
    private void Start()
    {
        // JointSpring is a struct, so this assignment copies its current values into the hinge;
        // the spring and damper written below reach the joints only when FixedUpdate assigns the
        // array again.
        joint[0].spring = jointspring[0];
        joint[1].spring = jointspring[1];
        jointspring[0].spring = spring;
        jointspring[0].damper = damping;
        jointspring[1].spring = spring;
        jointspring[1].damper = damping;
        //初始状态供角度计算使用
        x_old = 137.4 - Mathf.Acos(Mathf.Sqrt(base_date_x0_position * base_date_x0_position + base_date_y0_position * base_date_y0_position + base_date_z0_position * base_date_z0_position) / 240) * 180 / Mathf.PI - Mathf.Atan(base_date_y0_position / Mathf.Sqrt(base_date_x0_position * base_date_x0_position + base_date_z0_position * base_date_z0_position)) * 180 / Mathf.PI;
        // x_old and y_old are the joint angles for the home point (20.95, 132.52, 0), from the
        // same formulas as Position_calculate, so the first point move has a reference.
        y_old = (Mathf.Acos(Mathf.Sqrt(base_date_x0_position * base_date_x0_position + base_date_y0_position * base_date_y0_position + base_date_z0_position * base_date_z0_position) / 240) - Mathf.Atan(base_date_y0_position / Mathf.Sqrt(base_date_x0_position * base_date_x0_position + base_date_z0_position * base_date_z0_position))) * 180 / Mathf.PI + 25.90;
        //设置程序开始运行时使电机进行复位
        isReset = true;
    }

    /// <summary>
    /// The three mode blocks are independent; the handlers clear the other flags so one block
    /// normally acts. Motion is a Lerp or Slerp by a step-sized fraction, e.g. 2% of the remaining
    /// gap per 0.02 s step for direct mode.
    /// </summary>
    void FixedUpdate()
    {
        /*判断零点的操控情况*/
        base_rotation = my_BaseAngle.transform.rotation;
        /*使电机弹簧恢复*/
        joint[0].spring = jointspring[0];
        joint[1].spring = jointspring[1];
        jointspring[0].spring = spring;
        jointspring[0].damper = damping;
        jointspring[1].spring = spring;
        jointspring[1].damper = damping;

        //电机运动情况的判断
        if (isDown == true)
        {
            /*使电机弹簧恢复*/
            jointspring[0].spring = spring;
            jointspring[0].damper = damping;
            jointspring[1].spring = spring;
            jointspring[1].damper = damping;
            /*电机运动*/
            Quaternion A = Quaternion.Euler(new Vector3(0, base_date, 0));//计算底盘要旋转的角度
            my_BaseAngle.transform.rotation = Quaternion.Slerp(my_BaseAngle.transform.rotation, A * z_temp, 2 * Time.fixedDeltaTime);//转动底盘
            // Joint targets head toward the values captured at the command plus the typed X and Y,
            // e.g. a captured 10 plus a typed 5 approaches 15.
            jointspring[0].targetPosition = Mathf.Lerp(jointspring[0].targetPosition, x_temp + base_date_x, Time.fixedDeltaTime);
            jointspring[1].targetPosition = Mathf.Lerp(jointspring[1].targetPosition, y_temp + base_date_y, Time.fixedDeltaTime);
        }
        /*复位情况判断*/
        if (isReset == true)
        {
            /*复位程序中弹簧复原*/
            jointspring[0].spring = spring;
            jointspring[0].damper = damping;
            jointspring[1].spring = spring;
            jointspring[1].damper = damping;
            // Reset pose: joint targets -27 and -14 and zero base rotation, approached by 1.5
            // times the step fraction.
            jointspring[0].targetPosition = Mathf.Lerp(jointspring[0].targetPosition, -27, 1.5f * Time.fixedDeltaTime);
            jointspring[1].targetPosition = Mathf.Lerp(jointspring[1].targetPosition, -14, 1.5f * Time.fixedDeltaTime);
            Quaternion A = Quaternion.Euler(Vector3.zero);
            my_BaseAngle.transform.rotation = Quaternion.Slerp(my_BaseAngle.transform.rotation, A, 1 * Time.deltaTime);
            base_date_z0_position = 0;
            base_date_x0_position = 20.95f;
            base_date_y0_position = 132.52f;
        }

        //根据点的位置进行运动的程序
        if (isPosition == true)
        {
            // Turns the base first, then moves each joint toward its stored base plus the pending
            // increment. After Second moves the increment into the base and zeroes it, the sum is
            // unchanged, so the motion does not jump.
            Control_rotation_reback();
            jointspring[0].targetPosition = Mathf.Lerp(jointspring[0].targetPosition, Convert.ToSingle(x_difference) + x_temp_position, 0.5f * Time.fixedDeltaTime);
            jointspring[1].targetPosition = Mathf.Lerp(jointspring[1].targetPosition, Convert.ToSingle(y_difference) + y_temp_position, 0.5f * Time.fixedDeltaTime);
            Debug.Log("已调用运动");
        }



    }
    /// <summary>
    /// Starts direct mode from the input fields: clears point and reset modes and records the
    /// current joint targets and base rotation as the origin for the offsets.
    /// </summary>
    public void OnstartSetposition()
    {
        /*首先进行判断，调用用inputfield控制时取消点位运动*/
        isPosition = false;
        isReset = false;
        /*为了能让每次自定义控制开启前不受上一次点位运动的影响，将电机的弹性归零*/
        joint[0].spring = jointspring[0];
        joint[1].spring = jointspring[1];
        /*储存上一次点位运动电机的参数*/
        x_temp = jointspring[0].targetPosition;
        y_temp = jointspring[1].targetPosition;
        z_temp = my_BaseAngle.transform.rotation;
        /*inputfield的读取处理*/
        if (my_InputField_X.text == "" || my_InputField_Y.text == "" || my_InputField_Z.text == "")
        {
            // With any field empty, direct mode stays off; text that is not a number reaches
            // Convert.ToSingle or float.Parse, which throw FormatException.
            isDown = false;
            print("请输入完整数据");
        }
        else
        {
            base_date = -Convert.ToSingle(my_InputField_Z.text);//读取Z值实时控制底座情况
            base_date_x = float.Parse(my_InputField_X.text);//读取X值实时控制数值
            base_date_y = float.Parse(my_InputField_Y.text);//读取Y值实时控制数值
            isDown = true;
        }

    }
    public void OnReset()
    {
        isDown = false;
        isPosition = false;
        isReset = true;

        joint[0].spring = jointspring[0];
        joint[1].spring = jointspring[1];
  
        //将角度参数置零
        acculate_angle = 0;
    }
    /// <summary>
    /// Handles a typed point move: reads the position fields, checks reach, and on success computes
    /// the increments and schedules Second 0.1 s later to make the point the new reference.
    /// </summary>
    public void OnToPosition()
    {
        isDown = false;
        isReset = false;
        /*为了能让每次继续点位控制时不受每次inputfield控制的参数，将电机的弹性归零*/
        joint[0].spring = jointspring[0];
        joint[1].spring = jointspring[1];
        if (my_InputField_X_position.text == "" || my_InputField_Y_position.text == "" || my_InputField_Z_position.text == "")
        {
            isPosition = false;
            print("请输入完整数据");
        }
        else
        {

            base_date_z_position = float.Parse(my_InputField_Z_position.text);
            base_date_x_position = float.Parse(my_InputField_X_position.text);
            base_date_y_position = float.Parse(my_InputField_Y_position.text);
            checkMotionRange(base_date_x_position, base_date_y_position, base_date_z_position);
            if (inbounds == 1)
            {
                /*储存上一次点位运动电机的参数*/
                if (isPosition == false)
                {
                    // Bases are captured only on entering point mode; during consecutive point
                    // moves they are kept and advanced by Second instead.
                    x_temp_position = jointspring[0].targetPosition;
                    y_temp_position = jointspring[1].targetPosition;
                    z_temp_position = my_BaseAngle.transform.rotation;
                }
                CalculateFromPosition();
                /*为了方便计算，上一次成功运动到达的相应点的坐标值为指定的坐标计算做准备*/
                Invoke("Second", 0.1f);//0.1秒后替换以上两个参数接口
                inbounds--;
                round_Text.text = "";
            }
            else
            {
                round_Text.text = "该点不在运动范围内!";
                Debug.Log("该点不在运动范围内");
            }

        }
    }

    /*对旧坐标的替换接口*/
    public void Second()
    {
        base_date_x0_position = base_date_x_position;
        base_date_y0_position = base_date_y_position;
        base_date_z0_position = base_date_z_position;
        //旧坐标替换后，电机的目标值作为下一次点位运动的参数
        x_temp_position += Convert.ToSingle(x_difference);
        // Together with the line above, folds the joint increments into the stored bases, so base
        // plus increment stays the same target once the increments are zeroed below.
        y_temp_position += Convert.ToSingle(y_difference);
        // Advances the base rotation by the yaw increment, converted from radians to degrees, so
        // that F in Control_rotation_reback becomes identity without changing the aim.
        z_temp_position = Quaternion.Euler(new Vector3(0, Convert.ToSingle(z_direction * 180 / Math.PI), 0)) * z_temp_position;
        x_difference = y_difference = z_direction = 0;
        Debug.Log("已调用替换");
    }

    /*计算电机转动角度*/
    public void Position_calculate()
    {
        isPosition = true;
        // x and y are the two joint angles in degrees for the new point, from its distance to the
        // origin and its elevation angle; x_old and y_old below apply the same formulas to the
        // reference point.
        x = 137.4 - Mathf.Acos(Mathf.Sqrt(base_date_x_position * base_date_x_position + base_date_y_position * base_date_y_position + base_date_z_position * base_date_z_position) / 240) * 180 / Mathf.PI - Mathf.Atan(base_date_y_position / Mathf.Sqrt(base_date_x_position * base_date_x_position + base_date_z_position * base_date_z_position)) * 180 / Mathf.PI;
        y = (Mathf.Acos(Mathf.Sqrt(base_date_x_position * base_date_x_position + base_date_y_position * base_date_y_position + base_date_z_position * base_date_z_position) / 240) - Mathf.Atan(base_date_y_position / Mathf.Sqrt(base_date_x_position * base_date_x_position + base_date_z_position * base_date_z_position))) * 180 / Mathf.PI + 25.90;
        // z is the angle in radians between the horizontal projections (x, z) of the reference and
        // new points, from acos of their dot product over their lengths; points passing
        // checkMotionRange have horizontal length at least 20.95, so the divisor is non-zero.
        z = Mathf.Acos((base_date_x0_position * base_date_x_position + base_date_z0_position * base_date_z_position) / Mathf.Sqrt((base_date_x0_position * base_date_x0_position + base_date_z0_position * base_date_z0_position) * (base_date_x_position * base_date_x_position + base_date_z_position * base_date_z_position)));

        x_old = 137.4 - Mathf.Acos(Mathf.Sqrt(base_date_x0_position * base_date_x0_position + base_date_y0_position * base_date_y0_position + base_date_z0_position * base_date_z0_position) / 240) * 180 / Mathf.PI - Mathf.Atan(base_date_y0_position / Mathf.Sqrt(base_date_x0_position * base_date_x0_position + base_date_z0_position * base_date_z0_position)) * 180 / Mathf.PI;
        y_old = (Mathf.Acos(Mathf.Sqrt(base_date_x0_position * base_date_x0_position + base_date_y0_position * base_date_y0_position + base_date_z0_position * base_date_z0_position) / 240) - Mathf.Atan(base_date_y0_position / Mathf.Sqrt(base_date_x0_position * base_date_x0_position + base_date_z0_position * base_date_z0_position))) * 180 / Mathf.PI + 25.90;
        x_difference = x - x_old;
        y_difference = y - y_old;

        // The cross product of the two horizontal vectors picks the turn sense. For example,
        // reference (20.95, 0) and new (0, 50) give 0·0 − 20.95·50 = −1047.5 < 0, so z_direction =
        // z = π/2 and 90 is added to acculate_angle.
        direction = base_date_x_position * base_date_z0_position - base_date_x0_position * base_date_z_position;
        if (direction < 0)
        {
            z_direction = z;
        }
        else
        {
            z_direction = -z;
        }

        acculate_angle = acculate_angle + Convert.ToSingle(z_direction * 180 / Math.PI);
        Debug.Log("已调用计算");
        Debug.Log(acculate_angle);

    }

    /*线上调用的接口*/
    public void position_diaoyong()
    {
        // Entry point for coordinates received over MQTT: leaves direct and reset modes and clears
        // inbounds before the range check.
        isDown = false;
        isReset = false;
        inbounds = 0;
        checkMotionRange(mqtt_message.message_x, mqtt_message.message_y, mqtt_message.message_z);
        if (inbounds == 1)
        {
            // Only an in-range message replaces the target; otherwise the previous target point is
            // kept for the CalculateFromPosition call that MqttController makes next.
            base_date_x_position = mqtt_message.message_x;
            base_date_y_position = mqtt_message.message_y;
            base_date_z_position = mqtt_message.message_z;
            inbounds = 0;
        }
        else
        {
            Debug.Log("该点不在运动范围内");
        }
        if (isPosition == false)//点位运动中沿用上一次点位运动的参数，由Second补给
        {
            x_temp_position = jointspring[0].targetPosition;
            y_temp_position = jointspring[1].targetPosition;
            // Uses base_rotation, the copy taken at the start of FixedUpdate, rather than reading
            // the transform here.
            z_temp_position = base_rotation;
        }
        Debug.Log(z_temp_position);
        Debug.Log(x_temp_position);
        Debug.Log(base_date_x_position);
        Debug.Log("已调用diaoyong");

    }
    /*计算电机转动角度*/
    public void CalculateFromPosition()
    {
        Position_calculate();
    }
    /*监听字符串防止继续在电机零点位置动作*/
    public void Get_home()
    {
        // Compares the last MQTT payload with the exact text "home"; OnReset then stops point and
        // direct modes so they do not pull against the reset.
        if (mqtt_message.text == "home")
        {
            isReset = true;
            OnReset();//与复位按钮相同，停止点位运动，否则两者互相牵制
        }
    }
    /*判断输入点是否在运动范围内*/
    void checkMotionRange(double x, double y, double z)
    {
        
        // The check works in a vertical plane: x becomes the horizontal distance √(x²+z²), e.g.
        // (60, y, 80) gives 100 and falls in the 75–164.85 band.
        x = Math.Sqrt(x * x + z * z); //合并X-Y平面上的坐标变换;

        //左平面
        if ((20.95 <= x) && (x <= 30.98))
        {
            // Inner band: y must lie between two circular-arc bounds; this if stands apart from
            // the else-if chain below, none of whose branches covers these x values.
            double angleSigma = Math.Acos((x - 107.58) / 113.93);
            double angleTheta = Math.Acos((x + 87.8) / 120);
            double yMin = 120.0 * Math.Sin(angleTheta) + 81.81;
            double yMax = 113.96 * Math.Sin(angleSigma) + 58.425;
            if (y >= yMin && y <= yMax) { inbounds = 1; }
        }
        if ((30.98 < x) && (x < 75))
        {
            double angleSigma = Math.Acos((x - 107.58) / 113.93);
            double yMax = 113.96 * Math.Sin(angleSigma) + 58.425;
            // The lower bound is the circle of radius 75 around the origin, √(75² − x²); e.g. x =
            // 60 gives yMin = 45.
            double yMin = Math.Sqrt(75 * 75 - x * x);
            if (y >= yMin && y <= yMax) { inbounds = 1; }
        }
        //原点平面
        else if (x == 75.0)
        {
            // This branch needs exact equality; x just below or above 75 falls in a neighbouring
            // band.
            if (y >= -116.6 && y <= 167.63) { inbounds = 1; }
        }
        //右平面
        else if ((75 < x) && (x <= 164.85))
        {
            double angleSigma = Math.Acos((x - 107.58) / 113.93);
            double yMax = 113.96 * Math.Sin(angleSigma) + 58.425;
            double angleTheta = Math.Acos((x - 109.34) / 120.0);
            double yMin = -120.0 * Math.Sin(angleTheta) - 49.40;
            if (y >= yMin && y <= yMax) { inbounds = 1; }
        }
        else if ((164.85 < x) && (x <= 227.66))
        {
            // Outer band: y is bounded by the circle of radius 227.66, ±√(227.66² − x²); e.g. x =
            // 200 allows about −108.8 to 108.8. Distances below 20.95 or above 227.66 match no
            // band and leave inbounds unchanged.
            double angleTheta = Math.Acos((x) / 227.66);
            double yMax = 227.66 * Math.Sin(angleTheta);
            double yMin = 227.66 * Math.Sin(-1 * angleTheta);
            if (y >= yMin && y <= yMax) { inbounds = 1; }
        }
    }
    /*根据直线计算是否进行旋转*/
    void Control_rotation_reback()
    {
        // F is the pending yaw increment; while acculate_angle stays within one turn, the base
        // slerps toward F applied to the stored base rotation.
        Quaternion F = Quaternion.Euler(new Vector3(0, Convert.ToSingle(z_direction * 180 / Math.PI), 0));
        if (-ROUND_ANGLE < acculate_angle && acculate_angle < ROUND_ANGLE)
        {
            reback = true;
        }//没旋转过
        

        // Beyond +360, unwinding has two stages. rebackto_180 turns the base while reback is true
        // and schedules pp. Once pp sets sign, the base slerps toward acculate_angle − 360, e.g.
        // 400 gives a 40° target.
        if (acculate_angle > ROUND_ANGLE)
        {
            Debug.Log("已调用1");
            rebackto_180();         
            if (sign == 1)
            {
                reback = false;
                Quaternion D = Quaternion.Euler(new Vector3(0,Convert.ToSingle( acculate_angle - ROUND_ANGLE), 0));//计算底盘要旋转的角度     
                my_BaseAngle.transform.rotation = Quaternion.Slerp(my_BaseAngle.transform.rotation, D,Time.fixedDeltaTime);
                // Unity's Quaternion == is an approximate comparison, so this holds once the slerp
                // is close enough; angle_calculate_ni then takes 360 off the sum.
                if(my_BaseAngle.transform.rotation== Quaternion.Euler(new Vector3(0, Convert.ToSingle(acculate_angle - ROUND_ANGLE), 0)))
                {
                    angle_calculate_ni();
                }
                
            }
           
        }

       
         else if (acculate_angle < -ROUND_ANGLE)
        {
            // Mirror case below −360: rebackto180, a target of acculate_angle + 360, and
            // angle_calculate_shun adding 360 back.
            Debug.Log("已调用2");
            rebackto180();     
            if (sign == 1)
            {
                reback = false;
                Quaternion E = Quaternion.Euler(new Vector3(0,Convert.ToSingle( acculate_angle + ROUND_ANGLE), 0));//计算底盘要旋转的角度                 
                my_BaseAngle.transform.rotation = Quaternion.Slerp(my_BaseAngle.transform.rotation, E, Time.fixedDeltaTime);
                if (my_BaseAngle.transform.rotation == Quaternion.Euler(new Vector3(0, Convert.ToSingle(acculate_angle+ROUND_ANGLE), 0)))
                {
                    angle_calculate_shun();
                }
            }
        }
        else
        {
            my_BaseAngle.transform.rotation = Quaternion.Slerp(my_BaseAngle.transform.rotation, F * z_temp_position, Time.fixedDeltaTime);
        }
     
       
    }
   
    /// <summary>
    /// Slerps the base toward −181° yaw on top of the stored base rotation; Invoke is issued on
    /// every step while reback is true, and each call runs pp 1.25 s later.
    /// </summary>
    void rebackto180()
    {
        if (reback == true)
        {
            my_BaseAngle.transform.rotation = Quaternion.Slerp(my_BaseAngle.transform.rotation, Quaternion.Euler(new Vector3(0, -181, 0))*z_temp_position, Time.fixedDeltaTime);
            
            Invoke("pp",1.25f);
            
            Debug.Log("已调用rebackto180");
        }
    }
    void rebackto_180()
    {
        if (reback == true)
        {
            my_BaseAngle.transform.rotation = Quaternion.Slerp(my_BaseAngle.transform.rotation, Quaternion.Euler(new Vector3(0, 182, 0)) * z_temp_position, Time.fixedDeltaTime);
            
            Invoke("pp", 1.25f);
           
            Debug.Log("已调用rebackto_180");
        }
    }
    void pp()
    {
        sign = 1;
    }
    /// <summary>
    /// Clears sign so the next overflow waits for pp again, and moves the sum back by one turn.
    /// </summary>
    void angle_calculate_shun()
    {
        sign = 0;
        acculate_angle = acculate_angle + ROUND_ANGLE;
        Debug.Log(acculate_angle);
    }
    void angle_calculate_ni()
    {
        sign = 0;
        acculate_angle = acculate_angle - ROUND_ANGLE;
        Debug.Log(acculate_angle);
    }

}
