using System;

namespace ElvoZo.Versioning
{
	/// <summary>
	/// Lookup key for the function that moves one type exactly one version up or down.
	/// </summary>
	public readonly record struct VersionChangeFunctionRegistration
	{
		/// <summary>
		/// For example, if we're converting from version 3 to version 7 of 'Character'
		/// (with 'FromVersion' set to 3, 4, 5 or 6)
		/// </summary>
		public string TypeName { get; }

		/// <summary>
		/// This is also a key part of the lookup, because we need to know which version of 
		/// 'Character' we're upgrading from, in order to know where to transition from going
		/// upwards to downwards versions
		/// </summary>
		public int FromVersion { get; }

		/// <summary>
		/// Not strictly necessary as it can be computed from the others, but it is there
		/// for convenience, because it can be worked out by whether or not the 'FromVersion' is higher,
		/// lower or equal to the target version, at the point of lookup.
		/// </summary>
		public int ToVersion { get; }

		/// <summary>
		/// This is derived from whether or not the version we're upgrading to is a lower number or
		/// higher number (or less as it may remain the same on any given step). This can be derived
		/// on its own at the point of lookup, but it may be convenient to have it be a part of the
		/// lookup key too, so we pass this around.
		/// </summary>
		public VersionChangeStepDirection StepDirection { get; }

		public VersionChangeFunctionRegistration(
			string typeName,
			int fromVersion,
			VersionChangeStepDirection stepDirection)
		{
			TypeName = typeName;
			FromVersion = fromVersion;
			StepDirection = stepDirection;
			// Any direction other than VersionUp counts as a downgrade. E.g.
			// Character from 3: upgrading gives ToVersion 4, downgrading gives 2.
			ToVersion = stepDirection == VersionChangeStepDirection.VersionUp ?
				fromVersion + 1 : fromVersion - 1; // downgrades to lower versions
		}

		/// <summary>
		/// ToVersion is left out because it follows from FromVersion and StepDirection, so keys
		/// that compare equal still hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return HashCode.Combine(TypeName, FromVersion, StepDirection);
		}
	}
}
