using System;

namespace Utils
{
	/// <summary>
	/// Animation helpers.
	/// </summary>
	public static class Animation
	{
		/// <summary>
		/// A value that follows its target with limited speed and acceleration, slowing in time
		/// to stop on the target rather than overshoot it.
		/// </summary>
		public class SmoothFollowFloat
		{
			public float maxSpeed { get; set; }
			public float maxAcceleration { get; set; }
			public float value { get; private set; }
			public float target { get; set; }

			float _speed;

			public SmoothFollowFloat(float value, float maxSpeed, float maxAcceleration, float speed)
			{
				this.value = value;
				this.target = value;
				this.maxSpeed = maxSpeed;
				this.maxAcceleration = maxAcceleration;
				_speed = speed;
			}

			public void Update(float deltaTime)
			{
				if (deltaTime <= 0f)
				{
					return;
				}
				float offset = target - value;
				// The fastest speed from which braking at maxAcceleration still stops on the target.
				float stoppingSpeed = (float)Math.Sqrt(2f * maxAcceleration * Math.Abs(offset));
				float desiredSpeed = Math.Sign(offset) * Math.Min(maxSpeed, stoppingSpeed);
				_speed = Maths.MoveTowards(_speed, desiredSpeed, maxAcceleration * deltaTime);

				float step = _speed * deltaTime;
				if (Math.Abs(step) >= Math.Abs(offset) && Math.Sign(step) == Math.Sign(offset))
				{
					value = target;
					_speed = 0f;
				}
				else
				{
					value += step;
				}
			}
		}
	}
}
