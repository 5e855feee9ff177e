using System;

namespace SelmeZa.UI.Controls;

/// <summary>
/// Critically-damped second-order system (Unity's <c>SmoothDamp</c> formulation):
/// spring-like settling toward a changing target, no overshoot, smooth derivative. Used for animating
/// displayed values so they converge to their target instead of snapping. Stateless —
/// the caller keeps <c>current</c>/<c>velocity</c> across tick callbacks.
/// </summary>
internal static class SmoothDamp
{
    /// <summary>One step: moves <paramref name="current"/> toward <paramref name="target"/> with <c>ref</c> <paramref name="velocity"/>,
    /// in a frame <paramref name="seconds"/> long, settling in roughly <paramref name="smoothTime"/> seconds.</summary>
    public static double Step(double current, double target, ref double velocity, double smoothTime, double seconds)
    {
        // The 1e-4 floor keeps a zero or negative smoothTime from dividing by zero; omega is the
        // spring stiffness, so smoothTime 0.5 gives omega 4.
        double omega = 2.0 / Math.Max(1e-4, smoothTime);
        double x = omega * seconds;
        // Cubic approximation of exp(-x) without the call; for x = 0.4 the factor is about 0.672
        // against exp's 0.670.
        double factor = 1.0 / (1.0 + x + (0.48 * x * x) + (0.235 * x * x * x));
        double change = current - target;
        double temp = (velocity + (omega * change)) * seconds;
        velocity = (velocity - (omega * temp)) * factor;
        double result = target + ((change + temp) * factor);

        // Overshoot guard: settle exactly on the target.
        if ((target > current) == (result > target))
        {
            // Zeroing velocity here stops the next step from carrying stale momentum past the
            // target.
            velocity = 0.0;
            return target;
        }

        return result;
    }
}
