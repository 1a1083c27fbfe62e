namespace GameViews.Cloud
{
	/// <summary>
	/// Which set of action icons the cloud view shows: none, the city menu or the travel menu.
	/// </summary>
	public enum MenuMode
	{
		Hidden,
		City,
		Travel,
	}
}
