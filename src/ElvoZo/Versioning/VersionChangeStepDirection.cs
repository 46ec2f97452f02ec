/*
 * Conversion step direction: VersionUp when the source version is lower than the target, otherwise
 * VersionDown.
 */
namespace ElvoZo.Versioning;

public enum VersionChangeStepDirection { VersionUp, VersionDown };
