/*
 * Orbits the camera around my_target: right-mouse drag rotates it about the target, the scroll
 * wheel changes its distance, and each frame it is placed at the target position plus a stored
 * offset, so it follows the target.
 */
using UnityEngine;

public class cameraMove : MonoBehaviour
{
    public float speed=2;
    public float scrollSpeed = 2;
    float mx_mouse;
    float my_mouse;
    Transform target;
    Vector3 offsetPosition;
    float distance;

    bool isRotate;

    public GameObject my_target;
    void Start()
    {
        target = my_target.transform;
        offsetPosition = transform.position - target.position;
    }

    // Update is called once per frame
    void Update()
    {
        lookAt();
        scrollView();
        // Runs after lookAt and scrollView have updated offsetPosition, so rotation and zoom both
        // apply this frame.
        transform.position = offsetPosition + target.position;
    }

    //镜头查看自转相机
    void lookAt()
    {
        /*控制视角的水平滑动和垂直滑动*/
        mx_mouse = Input.GetAxis("Mouse X");
        my_mouse = -Input.GetAxis("Mouse Y");
        //点击鼠标右键开始自转相机
        if (Input.GetMouseButtonDown(1))
        {
            isRotate = true;
        }
        //放开鼠标右键停止自转相机
        if (Input.GetMouseButtonUp(1))
        {
            isRotate = false;
        }
        
        if (isRotate)
        {
            transform.RotateAround(target.position, Vector3.up, mx_mouse * speed);//相机水平自转
            transform.RotateAround(target.position, transform.right, my_mouse * speed);//相机垂直自转
            /*限制视角的范围*/
            offsetPosition = transform.position - target.position;
            Vector3 pos = transform.position;
            Quaternion rot = transform.rotation;
            if (transform.eulerAngles.x > 30 || transform.eulerAngles.x < 80)
            {
                transform.position = pos;
                transform.rotation = rot;
            }
        }
    }

    //改变镜头远近
    void scrollView()
    {
        distance = offsetPosition.magnitude;
        // e.g. a 10-unit offset with wheel axis 0.1 and scrollSpeed 2 becomes 9.8; the direction
        // stays and only the length changes.
        distance -= Input.GetAxis("Mouse ScrollWheel") * scrollSpeed;
        offsetPosition = offsetPosition.normalized * distance;

    }
}
