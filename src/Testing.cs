using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scratch check of list behaviour after Destroy. Both logs print 1, because Destroy does not
/// remove the reference from the list.
/// </summary>
public class Testing : MonoBehaviour
{
    
    public List<GameObject> list = new List<GameObject>();

    // Start is called before the first frame update
    void Start()
    {
        var newObj = new GameObject();
        newObj.name = "test1";

        list.Add(newObj);

        Debug.Log(list.Count);

        Destroy(list[0]);

        Debug.Log(list.Count);
    }
}
