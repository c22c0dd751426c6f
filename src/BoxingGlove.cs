/*
 * Fires a glove attached to this object and pulls it back on a spring. DoFiringSequence is a
 * coroutine that arms the glove as kinematic at local z 2, frees it to physics, and waits 1.5
 * seconds. It then swaps in a new spring joint and waits until the glove is back within z 2.1
 * before destroying the whole object.
 */
using UnityEngine;
using System.Collections;


public class BoxingGlove : MonoBehaviour
{
    public GameObject glove;
    public GameObject smoke;
    
    public IEnumerator DoFiringSequence()
    {
        Arm();

        Instantiate(smoke, glove.transform.position, Quaternion.identity);

        Shoot();

        yield return StartCoroutine(Clk.WaitSeconds( 1.5f ) );

        PullBack();

        // The loop checks once per frame. Smoke and destruction wait until the spring has drawn
        // the glove back to z 2.1 or less.
        while (glove.transform.localPosition.z > 2.1f)
            yield return StartCoroutine(Clk.WaitFrame());

        Instantiate(smoke, glove.transform.position, Quaternion.identity);

        Destroy(gameObject);
	}



    public void Arm()
    {
        // Make the glove kinematic and attach it at a certain distance
        glove.transform.localPosition = new Vector3(0, 0, 2);
        glove.rigidbody.isKinematic = true;
    }

    public void Shoot()
    {
        glove.rigidbody.isKinematic = false;
    }

    public void PullBack()
    {
        // DestroyImmediate removes the old joint before the new one is added. Destroy would only
        // remove it at the end of the frame.
        DestroyImmediate(glove.GetComponent<SpringJoint>());

        var temp = glove.transform.localPosition;
        // The joint is added while the glove sits at the armed pose, and the glove is then put
        // back where the shot left it.
        glove.transform.localPosition = new Vector3(0, 0, 2);

        var spring = glove.AddComponent<SpringJoint>();

        spring.spring = 10000;
        spring.damper = 2000;
        // The anchor lies 8 units behind the glove along local z, and the stiff, damped spring
        // pulls the glove back towards it.
        spring.anchor = new Vector3( 0, 0, -8.0f ); 

        glove.transform.localPosition = temp;
    }
}
