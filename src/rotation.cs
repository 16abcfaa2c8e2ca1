using UnityEngine;

public class rotation : MonoBehaviour
{
	//change this depending on how fast you want it to be
	public float xRotation;
	public float yRotation;
	public float zRotation;

	void OnEnable()
	{
		// Call enable to turn it on (unless clickOn already started it while disabled)
		if (!IsInvoking("rotate"))
			InvokeRepeating("rotate", 0, 0.0167f);
	}

	void OnDisable()
	{
		// call cancelinvoke to turn it off
		CancelInvoke();
	}

	public void clickOn()
    {
		// Call enable to turn it on (once: while it already turns a second repeat would double the speed)
		if (!IsInvoking("rotate"))
			InvokeRepeating("rotate", 0, 0.0167f);
	}

	public void clickOff()
	{
		// call cancelinvoke to turn it off
		CancelInvoke();
	}

	//This turns what is being called every update to what is being called every tick
	void rotate()
    {
		//add to transform rotation
		transform.localEulerAngles += new Vector3(xRotation, yRotation, zRotation);

	}
}
