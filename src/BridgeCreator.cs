/*
 * Builds a rope bridge in Awake as a chain of plank rigid bodies between this object and
 * end_point, hinged to each other and pinned at both ends with configurable joints. A LineRenderer
 * then draws two ropes under the planks, redrawn each unpaused frame from the planks' current
 * transforms. BuildBridge must run before UpdateRopePositions, which reads segments and ropes.
 * Both this object and end_point need a Rigidbody for the end joints.
 */
using UnityEngine;

public class BridgeCreator : MonoBehaviour 
{
	public Transform end_point;
	public float width;
	public float thickness;
	public float bridge_mass;

    public GameObject planksMesh;

    public int planks_per_segment = 1;
    public int num_segments;
	
	public Material rope_material;
	public float rope_width;
	public float rope_distance;

    /// <summary>
    /// Static, so it holds the y of the last bridge to wake.
    /// </summary>
    public static float bridgeHeight = 0;

    [System.NonSerialized]
    public GameObject[] segments;
    private LineRenderer ropes;

    public void Awake()
    {
    	BuildBridge();
        bridgeHeight = this.transform.position.y;
    }

    public void Update()
	{
        // PauseControl.instance must exist; while paused the ropes stay where they were last
        // drawn.
        if (PauseControl.instance.gamePaused == true)
        {
            return;
        }

        UpdateRopePositions();
	}

    public void BuildBridge()
    {
        // Per-segment step: with end_point 10 units away and num_segments 5, each step is 2 units
        // and the first plank centre sits 1 unit from this object; num_segments must be at least
        // 1.
        Vector3 segment_direction = (end_point.position - this.transform.position) / num_segments;
        Vector3 half_segment = segment_direction / 2;
        float segment_mass = bridge_mass / num_segments;

        segments = new GameObject[num_segments];
        Vector3 segment_position = this.transform.position + half_segment;

        // A template plank is set up once with collider, rigidbody and hinge, cloned for each
        // segment, then destroyed.
        GameObject plank = Instantiate(planksMesh, Vector3.zero, Quaternion.AngleAxis(180, Vector3.up)) as GameObject;
        
        plank.name = "BridgeSection";
        plank.SetActive(true);

        plank.tag = "bridge";
        plank.layer = 13;

        // Add a collider.
        BoxCollider plankCollider = plank.AddComponent<BoxCollider>();
        plankCollider.size = new Vector3(segment_direction.magnitude, thickness, width);

        // Add a rigidbody to the thing.
        Rigidbody plank_rigidbody = plank.AddComponent<Rigidbody>();
        plank_rigidbody.mass = segment_mass;
        plank_rigidbody.interpolation = RigidbodyInterpolation.None;

        // Create the joint between the segments.
        HingeJoint plank_joint = plank.AddComponent<HingeJoint>();
        // The hinge sits half a segment along the span, where the next plank begins, and swings
        // between -5 and 5 degrees.
        plank_joint.anchor = half_segment;
        plank_joint.axis = Vector3.forward;
        plank_joint.useSpring = false;
        plank_joint.useLimits = true;

        JointLimits limits = plank_joint.limits;
        limits.min = -5;
        limits.max = 5;
        plank_joint.limits = limits;

        for (int i = 0; i < num_segments; i++)
        {
            segments[i] = Instantiate(plank, segment_position, Quaternion.identity) as GameObject;
            segment_position += segment_direction;
        }

		// Connect the joints between the segments.
		for (int i = 0; i < num_segments - 1; i++)
		{
			// Each plank hinges to the next one; the last has no neighbour.
			segments[i].hingeJoint.connectedBody = segments[i+1].rigidbody;
		}
		
		// We don't need the joint on the last link, since it doesn't connect to anything.
		Destroy(segments[num_segments - 1].hingeJoint);

		// The first plank is pinned to this object's rigidbody and the last to end_point's, with
		// anchors at their outer ends.
		SetupExtremityJoint(segments[0], rigidbody).anchor =
				new Vector3(half_segment.magnitude, 0, 0);
		SetupExtremityJoint(segments[num_segments - 1], end_point.rigidbody).anchor =
				new Vector3(-half_segment.magnitude, 0, 0);

		// Destroy the original, since it's no longer needed.
		Destroy (plank);
		GameObject rope_object = new GameObject("BridgeRope");
		ropes = rope_object.AddComponent<LineRenderer>();

		ropes.useWorldSpace = true;
		ropes.sharedMaterial = rope_material;
		// Two ropes in one line: with 3 segments there are 8 vertices, rope 0 using 0 to 3 and
		// rope 1 using 4 to 7 in reverse, so the line runs out along one side and back along the
		// other.
		ropes.SetVertexCount((num_segments + 1) * 2);
		ropes.SetWidth(rope_width, rope_width);
		ropes.SetColors(new Color(1, 1, 1, 1), new Color(1, 1, 1, 1));

		UpdateRopePositions();
	}

	public ConfigurableJoint SetupExtremityJoint(GameObject segment, Rigidbody attachment)
	{
		// Linear motion is locked and only rotation about x is limited, so the end plank stays
		// attached but can tilt and turn.
		ConfigurableJoint joint = segment.AddComponent<ConfigurableJoint>();
		
		joint.axis = Vector3.right;
		joint.secondaryAxis = Vector3.up;
		
		joint.xMotion = ConfigurableJointMotion.Locked;
		joint.yMotion = ConfigurableJointMotion.Locked;
		joint.zMotion = ConfigurableJointMotion.Locked;
		
		joint.angularXMotion = ConfigurableJointMotion.Limited;
		joint.angularYMotion = ConfigurableJointMotion.Free;
		joint.angularZMotion = ConfigurableJointMotion.Free;
		
		// Linear limit 0 with damper 50 on the locked axes.
		SoftJointLimit limit = joint.linearLimit;
		limit.limit = 0;
		limit.damper = 50;
		joint.linearLimit = limit;
		
		joint.connectedBody = attachment;
		
		return joint;
	}
	
	public void UpdateRopePositions()
	{
		// Segment length comes from the current endpoint distance, not from the planks' positions.
		float segment_length = Vector3.Distance(end_point.position, this.transform.position) / num_segments;
		
		// Count up to build both ropes.
		for (int i = 0; i < 2; i++) 
		{
			float offset;
			if (i == 0)
				offset = rope_distance;
			else
				offset = -rope_distance;
			
			// Find the positions for each of the segments
			for (int j = 0; j < num_segments; j++) 
			{
				// Each rope point lies at the plank's +x end, below it by half the thickness plus
				// half the rope width, and out to one side by rope_distance.
				Vector3 position = segments[j].transform.TransformPoint(new Vector3(segment_length/2, -thickness/2 - rope_width/2, offset));
				
				// Rope 1 fills from the top down, e.g. with 3 segments j = 0 goes to index 7 and j
				// = 2 to index 5.
				ropes.SetPosition((i == 0 ? j : (2 * (num_segments + 1) - j - 1)), position);
			}
			
			// Add an extra point for the last segment, which spans the distance between the left and
			// the right end points.
			Vector3 last_position = segments[num_segments - 1].transform.TransformPoint(new Vector3(-segment_length/2, -thickness/2 - rope_width/2, offset));
			
			// The extra point at the last plank's -x end takes the middle indices, num_segments
			// and num_segments + 1, joining the two rope runs.
			ropes.SetPosition(i == 0 ? num_segments : num_segments + 1, last_position);
		}
    }
}
