/*
 * Runs one PID loop per axis, with vector gains that can differ per axis. Each Update call uses
 * the stored previous measurement and the accumulated integral, so it should be called once per
 * step with a nonzero dt. Reset clears both before a new setpoint sequence.
 */
using UnityEngine;

namespace AI.Components
{
    // https://en.wikipedia.org/wiki/PID_controller#PID_algorithm
    // https://en.wikipedia.org/wiki/Integral_windup
    // https://en.wikipedia.org/wiki/PID_controller#Loop_tuning
    public class ThreeAxisPID
    {
        public Vector3 Kp;
        public Vector3 Kd;
        public Vector3 Ki;

        public Vector3 outputMin;
        public Vector3 outputMax;
        
        private Vector3 previousInput;
        private Vector3 integral;
        private Vector3 integralMin;
        private Vector3 integralMax;
        private bool boundsSet;


        public ThreeAxisPID(Vector3 kp, Vector3 ki, Vector3 kd)
        {
            Kp = kp;
            Ki = ki;
            Kd = kd;
        }

        public ThreeAxisPID(float kp, float ki, float kd)
        {
            Kp = kp._xxx();
            Ki = ki._xxx();
            Kd = kd._xxx();
        }

        public void Reset()
        {
            previousInput = Vector3.zero;
            integral = Vector3.zero;
        }

        public void SetBounds()
        {
            // Dividing the output limits by Ki gives the integral range, and boundsSet enables
            // clamping in Update.
            integralMin = outputMin.DivideBy(Ki);
            integralMax = outputMax.DivideBy(Ki);
            boundsSet = true;
        }

        // current = measured process value 
        // target = control setpoint
        public Vector3 Update(Vector3 current, Vector3 target, float dt)
        {
            // The derivative comes from the measured value, not the error. Right after Reset the
            // previous input is zero, so current (2, 0, 0) with dt 0.02 gives 100 on x.
            var derivative = (current - previousInput) / dt;
            previousInput = current;
            
            var error = target - current;
            integral = integral + error.Scaled(Ki) * dt;
            if (boundsSet)
                integral = Vector3.Max(outputMin, Vector3.Min(outputMax, integral));
            
            // The derivative term is subtracted because it is taken from the measurement, which
            // moves opposite to the error.
            var output = error.Scaled(Kp) + integral - derivative.Scaled(Kd);
            if (boundsSet)
                output = Vector3.Max(outputMin, Vector3.Min(outputMax, output));
            return output;
        }
    }
}
