using UnityEngine;

//The HUD slider for nacelle tilt, the same slider as thrust's
public class EnginesTilt : EnginePower
{
}
