using UnityEngine;

public class RotatingTestObject : MonoBehaviour
{
    public float speed=1;
    public float angle = 200;
    Quaternion temp;
    // Start is called before the first frame update
    void Start()
    {
        temp = transform.rotation;
    }

    // Update is called once per frame
    void Update()
    {
        // Slerp takes the shorter arc, so an angle of 200 turns the object 160 degrees the other
        // way.
        transform.rotation = Quaternion.Slerp(transform.rotation, temp * Quaternion.Euler(new Vector3(0, angle, 0)),Time.deltaTime * speed);
        if (transform.rotation == Quaternion.Euler(new Vector3(0, 150, 0)))
        {
            Debug.Log(1);
        }
    }
}
