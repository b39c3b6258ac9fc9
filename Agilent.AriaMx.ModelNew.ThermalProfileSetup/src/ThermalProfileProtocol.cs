/*
 * Event arguments for changes to protocol intervals and plateaus. Two abstract levels sit under
 * ElementChangedEventArgs, so a handler can test for the plateau kind before casting to a concrete
 * type. Each concrete class carries the old and new value of one quantity: temperature step, time
 * step, duration or temperature. Those values are set once in the constructor and are read-only
 * after that.
 */
using System.Xml.Schema;
using System.Xml.Serialization;

using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.Generic.ThermalProfile;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.UndoRedo;
using Microsoft.Practices.ServiceLocation;

namespace Agilent.AriaMx.ModelNew.ThermalProfileSetup {
	/// <summary>
	/// Common base for every interval change; IntervalCollectionChangedEventArgs derives directly
	/// from it.
	/// </summary>
	public abstract class ThermalProfileProtocolIntervalEventArgs : ElementChangedEventArgs
	{
		protected ThermalProfileProtocolIntervalEventArgs()
		{}
	}

	public abstract class ThermalProfileProtocolPlateauEventArgs : ThermalProfileProtocolIntervalEventArgs
	{
		protected ThermalProfileProtocolPlateauEventArgs()
		{}
	}

	/// <summary>
	/// Old and new temperature step, as doubles.
	/// </summary>
	public class TemperatureStepChangedEventArgs : ThermalProfileProtocolPlateauEventArgs
	{
		private readonly double m_oldTemperatureStep;
		private readonly double m_newTemperatureStep;

		public TemperatureStepChangedEventArgs(double oldTemperatureStep,
			double newTemperatureStep)
		{
			m_oldTemperatureStep = oldTemperatureStep;
			m_newTemperatureStep = newTemperatureStep;
		}

		public double OldTemperatureStep
		{
			get { return m_oldTemperatureStep; }
		}

		public double NewTemperatureStep
		{
			get { return m_newTemperatureStep; }
		}
	}

	/// <summary>
	/// Old and new time step, as integers.
	/// </summary>
	public class TimeStepChangedEventArgs : ThermalProfileProtocolPlateauEventArgs
	{
		private readonly int oldTimeStep;
		private readonly int newTimeStep;

		public TimeStepChangedEventArgs(int oldTimeStep, int newTimeStep)
		{
			this.oldTimeStep = oldTimeStep;
			this.newTimeStep = newTimeStep;
		}

		public int OldTimeStep
		{
			get { return oldTimeStep; }
		}

		public int NewTimeStep
		{
			get { return newTimeStep; }
		}
	}

	/// <summary>
	/// Old and new plateau duration, in whole seconds.
	/// </summary>
	public class DurationInSecondsChangedEventArgs : ThermalProfileProtocolPlateauEventArgs
	{
		private readonly int oldDurationInSeconds;
		private readonly int newDurationInSeconds;

		public DurationInSecondsChangedEventArgs(int oldDurationInSeconds, int newDurationInSeconds)
		{
			this.oldDurationInSeconds = oldDurationInSeconds;
			this.newDurationInSeconds = newDurationInSeconds;
		}

		public int OldDurationInSeconds
		{
			get { return oldDurationInSeconds; }
		}

		public int NewDurationInSeconds
		{
			get { return newDurationInSeconds; }
		}
	}

	/// <summary>
	/// Old and new plateau temperature, in degrees.
	/// </summary>
	public class TemperatureInDegreesChangedEventArgs : ThermalProfileProtocolPlateauEventArgs
	{
		private readonly double oldTemperatureInDegrees;
		private readonly double newTemperatureInDegrees;

		public TemperatureInDegreesChangedEventArgs(double oldTemperatureInDegrees,
			double newTemperatureInDegrees)
		{
			this.oldTemperatureInDegrees = oldTemperatureInDegrees;
			this.newTemperatureInDegrees = newTemperatureInDegrees;
		}

		public double OldTemperatureInDegrees
		{
			get { return oldTemperatureInDegrees; }
		}

		public double NewTemperatureInDegrees
		{
			get { return newTemperatureInDegrees; }
		}
	}
}
