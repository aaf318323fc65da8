/// <summary>
/// A contract to check readiness, read an untyped state object, and reset.
/// </summary>
internal interface IPlayerState
{
	bool IsReady();
	object GetState();
	void Reset();
}
