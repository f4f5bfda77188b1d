/*
 * Translates a TweenParams easing choice into a LeanTween easing call on an LTDescr and returns
 * the same descriptor, so it chains like LeanTween's own setters. Because the parameter type is
 * TweenParams, desc.setEase(tParams) binds to this extension, while LeanTween's instance overloads
 * still serve their own argument types. The checks run None, then Custom, then one block per
 * curve, so curve is read only when easing is In, Out or InOut.
 */
using UnityEngine;

public static class TweenUtils
{
    public static LTDescr setEase(this LTDescr desc, TweenParams tParams)
    {
        if (tParams.easing == TweenParams.Easing.None)
        {
            // The descriptor keeps whatever easing it already had.
            return desc;
        }
            
        if (tParams.easing == TweenParams.Easing.Custom)
        {
            // Binds to LTDescr's own AnimationCurve overload, not back to this method; curve is
            // ignored, so Custom with curve Sine still uses customCurve.
            return desc.setEase(tParams.customCurve);
        }
    
        // Each block returns on its match; for example, curve Back with easing Out skips the
        // earlier blocks and calls setEaseOutBack.
        if (tParams.curve == TweenParams.Curve.Sine)
        {
            if (tParams.easing == TweenParams.Easing.In) { return desc.setEaseInSine(); }
            if (tParams.easing == TweenParams.Easing.Out) { return desc.setEaseOutSine(); }
            if (tParams.easing == TweenParams.Easing.InOut) { return desc.setEaseInOutSine(); }
        }
            
        if (tParams.curve == TweenParams.Curve.Quad)
        {
            if (tParams.easing == TweenParams.Easing.In) { return desc.setEaseInQuad(); }
            if (tParams.easing == TweenParams.Easing.Out) { return desc.setEaseOutQuad(); }
            if (tParams.easing == TweenParams.Easing.InOut) { return desc.setEaseInOutQuad(); }
        }
            
        if (tParams.curve == TweenParams.Curve.Cubic)
        {
            if (tParams.easing == TweenParams.Easing.In) { return desc.setEaseInCubic(); }
            if (tParams.easing == TweenParams.Easing.Out) { return desc.setEaseOutCubic(); }
            if (tParams.easing == TweenParams.Easing.InOut) { return desc.setEaseInOutCubic(); }
        }
            
        if (tParams.curve == TweenParams.Curve.Quart)
        {
            if (tParams.easing == TweenParams.Easing.In) { return desc.setEaseInQuart(); }
            if (tParams.easing == TweenParams.Easing.Out) { return desc.setEaseOutQuart(); }
            if (tParams.easing == TweenParams.Easing.InOut) { return desc.setEaseInOutQuart(); }
        }
            
        if (tParams.curve == TweenParams.Curve.Quint)
        {
            if (tParams.easing == TweenParams.Easing.In) { return desc.setEaseInQuint(); }
            if (tParams.easing == TweenParams.Easing.Out) { return desc.setEaseOutQuint(); }
            if (tParams.easing == TweenParams.Easing.InOut) { return desc.setEaseInOutQuint(); }
        }
            
        if (tParams.curve == TweenParams.Curve.Expo)
        {
            if (tParams.easing == TweenParams.Easing.In) { return desc.setEaseInExpo(); }
            if (tParams.easing == TweenParams.Easing.Out) { return desc.setEaseOutExpo(); }
            if (tParams.easing == TweenParams.Easing.InOut) { return desc.setEaseInOutExpo(); }
        }
            
        if (tParams.curve == TweenParams.Curve.Circ)
        {
            if (tParams.easing == TweenParams.Easing.In) { return desc.setEaseInCirc(); }
            if (tParams.easing == TweenParams.Easing.Out) { return desc.setEaseOutCirc(); }
            if (tParams.easing == TweenParams.Easing.InOut) { return desc.setEaseInOutCirc(); }
        }
            
        if (tParams.curve == TweenParams.Curve.Back)
        {
            if (tParams.easing == TweenParams.Easing.In) { return desc.setEaseInBack(); }
            if (tParams.easing == TweenParams.Easing.Out) { return desc.setEaseOutBack(); }
            if (tParams.easing == TweenParams.Easing.InOut) { return desc.setEaseInOutBack(); }
        }

        if (tParams.curve == TweenParams.Curve.Elastic)
        {
            if (tParams.easing == TweenParams.Easing.In) { return desc.setEaseInElastic(); }
            if (tParams.easing == TweenParams.Easing.Out) { return desc.setEaseOutElastic(); }
            if (tParams.easing == TweenParams.Easing.InOut) { return desc.setEaseInOutElastic(); }
        }
            
        if (tParams.curve == TweenParams.Curve.Bounce)
        {
            if (tParams.easing == TweenParams.Easing.In) { return desc.setEaseInBounce(); }
            if (tParams.easing == TweenParams.Easing.Out) { return desc.setEaseOutBounce(); }
            if (tParams.easing == TweenParams.Easing.InOut) { return desc.setEaseInOutBounce(); }
        }
            
        // Every declared Curve and Easing pair returns above, so this is reached only for values
        // outside the enums, such as an integer cast to Curve, and the descriptor is left
        // unchanged.
        return desc;
    }
}
