// Stand-in for the RapidBlurEffect camera image effect (a third-party Unity script that can't be had
// here): holds its blur settings while the camera renders with it; rendering draws nothing, so it
// blurs nothing.
using UnityEngine;

public class RapidBlurEffect : MonoBehaviour
{
    /// <summary>How many times the image is halved before blurring.</summary>
    public int DownSampleNum = 2;

    /// <summary>How far apart the blur samples are.</summary>
    public float BlurSpreadSize = 3.0f;

    /// <summary>How many blur passes run.</summary>
    public int BlurIterations = 3;
}
