public enum ZoneTransitionMode
{
	NoZone,
	TransitionIn,
	TransitionOut
}
