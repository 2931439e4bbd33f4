namespace InputNameSpace
{
	// The horizontal sides, indexed like EnemyDetector.FoeLocation.
	public enum HorizontalLocation
	{
		LEFT = (int)EnemyDetector.FoeLocation.Left,
		RIGHT = (int)EnemyDetector.FoeLocation.Right
	}
}
