using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//used to disabled the screenUI (if necessary)

public class DisableScreenUI : EvreNix
{

    IEnumerator Start()
    {
        //needed to denote that initalization order
        yield return new WaitForSeconds(0.1f);
        // This runs 0.1 s after Start, so the canvas is hidden after other startup code has run.
        UIManager.GetScreenUICanvas().gameObject.SetActive(false);
    }

}
