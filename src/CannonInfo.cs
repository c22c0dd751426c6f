/// <summary>
/// Holds one cannon's meshes, materials, crosshair flag, upgrade visuals and three per-level
/// special-shot chances, filled by the cannon database parser.
/// </summary>
public class CannonInfo {
	public string id;
	public string cannonMesh;
	public string cannonballMesh;
	public string cannonMaterial;
	public string cannonballMaterial;
    public bool showHudCrosshair;
	public string upgradedOnHitParticle;
	public string upgradedCannonballMesh;
	public string upgradedCannonballMaterial;
	public string upgradedTrail;

	public int[] specialChanceByLevel = new int[3];
}
