/// <summary>
/// Names four fallback choices, numbered zero to three in declared order.
/// </summary>
public enum RotationFallbackType {
	RotationQuaternion,
	OrientationAndAcceleration,
	MagneticField,
	AccelerationOnly
}
