// Simple C# example code
using UnityEngine;
public class ActivateAndDeactivateForExample : MonoBehaviour
{
    /*
    The following component will activate and deactivate all of the
    GameObjects assigned to array objects[] for a 1 second period else continuously.
    */


    // Array to assign three GameObjects to.
    [SerializeField]
    GameObject[] objects;

    void Start()
    {
        // Calls the method the first time
        StartCoroutine("Enable");
    }


    System.Collections.IEnumerator Enable()
    {
        while (true)
        {
            for (int i = 0; i < 3; i++)
                objects[i].SetActive(true);

            // Yield back to the Unity engine until 1 second is
            // complete then return back to here
            yield return new WaitForSeconds(1f);
            for (int i = 0; i < 3; i++)
                objects[i].SetActive(false);
            yield return new WaitForSeconds(1f);
        }
    }
}
