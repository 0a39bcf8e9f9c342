/*
 * Converts elapsed time into a count of particles to emit, drawing a fresh random delay between
 * minDelay and maxDelay after each one.
 */
using Microsoft.Xna.Framework;

namespace InsaneGame4.WorldObjects
{
	public class ParticleTimer
	{
		private double minDelay;
		
		private double delayPeriod;
		
		public double DelayPeriod
		{
			get { return delayPeriod; }
			set { delayPeriod = value; }
		}
		
		private double currentTime;
		
		public ParticleTimer(double minDelay, double maxDelay)
		{
			this.minDelay = minDelay;
			this.delayPeriod = maxDelay - minDelay;
			
			this.currentTime = chooseRandomDelay();
		}
		
		public int numParticlesToEmit(double seconds)
		{
			int toRet = 0;
			
			currentTime -= seconds;
			// A long frame can owe several emissions, so the loop keeps adding delays until the
			// time is no longer negative.
			while (currentTime < 0.0)
			{
				currentTime += chooseRandomDelay();
				toRet++;
			}
			return toRet;
		}
		
		private double chooseRandomDelay()
		{
			return Util.getRandomDouble(delayPeriod) + minDelay;
		}
	}
}
