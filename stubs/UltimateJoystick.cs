// Stand-in for Ultimate Joystick, an asset-store on-screen joystick: the example sets its axes.
using System.Collections.Generic;
using UnityEngine;

public class UltimateJoystick : MonoBehaviour
{
    internal static readonly Dictionary<string, UltimateJoystick> joysticks = new Dictionary<string, UltimateJoystick>();

    public string joystickName;
    /// <summary>
    /// The axes are plain fields set from outside in this stub, whereas the real joystick computes
    /// them from touch input.
    /// </summary>
    public float horizontalAxis;
    public float verticalAxis;

    void Awake()
    {
        joysticks[joystickName] = this;
    }

    public static UltimateJoystick GetUltimateJoystick(string joystickName) => joysticks[joystickName];

    public static void DisableJoystick(string joystickName) => joysticks[joystickName].gameObject.SetActive(false);

    public static void EnableJoystick(string joystickName) => joysticks[joystickName].gameObject.SetActive(true);

    // There is no screen to lay it out on.
    public void UpdatePositioning()
    {
    }

    public static float GetHorizontalAxis(string joystickName) => Enabled(joystickName) ? joysticks[joystickName].horizontalAxis : 0f;

    public static float GetVerticalAxis(string joystickName) => Enabled(joystickName) ? joysticks[joystickName].verticalAxis : 0f;

    static bool Enabled(string joystickName) => joysticks[joystickName].gameObject.activeInHierarchy;
}
