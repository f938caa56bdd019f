/*
 * Static camera helpers. They fit the projection to the screen aspect, read and write saturation
 * through an HsbaEffect component, and set or clear culling-mask bits. They also map screen
 * corners to world points, clamp a window center inside the visible area, build viewport bounds
 * and zoom an orthographic camera toward a point. The corner getters feed the X and Y limits, and
 * those limits feed getClampedX, so the clamps follow the current screen size and camera position.
 */
using App;
using App.Coloring;
using ni.utils.math;
using UnityEngine;

namespace ni.camera {
using static GameContext;
using static UnityEngine.Screen;

public static class CameraUtils {
    
    public static readonly float ASPECT_4_BY_3 = 4f / 3f;
    public static readonly float ASPECT_16_BY_9 = 16f / 9f;
    public static readonly float ASPECT_21_BY_9 = 21f / 9f;

    /// <summary>
    /// Sets the vertical half-extent. When stretching is on, only screens wider than 21:9 get a
    /// larger X factor. For example, aspect 2.5 gives 2.5 / 2.333 ≈ 1.07, so the visible width
    /// stays at 2 × halfHeight × 21/9. Other screens get factors 1 and 1, which resets any earlier
    /// stretch.
    /// </summary>
    public static void adjustBetween_21x9_And_4x3(Camera camera, float halfHeight) {
        var aspect = getAspect();

        camera.orthographicSize = halfHeight;
        if (ConfigConstants.CameraStretch()) {
            if (aspect > ASPECT_21_BY_9) {
                stretch(camera, 1, aspect / ASPECT_21_BY_9);
            } else {
                stretch(camera, 1, 1);
            }
        }
    }

    public static bool isCurrentAspect_4x3_OrLess() => getAspect() <= ASPECT_4_BY_3;

    public static float getAspect() => (float) width / (float) height;
    
    /// <summary>
    /// Scales the default projection: m11 scales Y, m00 scales X, and a factor above 1 shrinks the
    /// visible world on that axis. Resetting the matrix first keeps repeated calls from multiplying
    /// earlier factors.
    /// </summary>
    private static void stretch(Camera camera, float height, float width) {
        // resolution independent AR
        camera.ResetProjectionMatrix();
        var mat = camera.projectionMatrix;
        mat.m11 *= height;
        mat.m00 *= width;
        camera.projectionMatrix = mat; // assign back;
    }

    public static float getMainCameraSaturation() {
        if (isCameraReady()) {
            return MainCamera.gameObject.GetComponent<HsbaEffect>()._HSLAAdjust.y;
        }
        return 0f;
    }
    
    public static void setMainCameraSaturation(float saturation) {
        if (isCameraReady()) {
            var post = MainCamera.gameObject.GetOrAddComponent<HsbaEffect>();
            // The y channel is the one getMainCameraSaturation reads back. The other channels are
            // reset to 0, 0 and 1, and updateCameraShader is then called to apply the change.
            post._HSLAAdjust = new Vector4(0, saturation, 0, 1);
            post.updateCameraShader();
        }
    }

    public static void includeLayer(Camera camera, string layerName) => includeLayer(camera, LayerMask.NameToLayer(layerName));

    /// <summary>
    /// A culling mask holds one bit per layer. OR sets the bit, AND with the inverted bit clears
    /// it, and XOR flips it, so two toggles restore the mask.
    /// </summary>
    public static void includeLayer(Camera camera, int layer) {
        camera.cullingMask |= 1 << layer;
    }
    
    public static void excludeLayer(Camera camera, string layerName) => excludeLayer(camera, LayerMask.NameToLayer(layerName));

    public static void excludeLayer(Camera camera, int layer) {
        camera.cullingMask &= ~(1 << layer);
    }

    public static void toggleLayer(Camera camera, string layerName) => toggleLayer(camera, LayerMask.NameToLayer(layerName));
    
    public static void toggleLayer(Camera camera, int layer) {
        camera.cullingMask ^= 1 << layer;
    }

    public static Vector3 getLeftTopPoint() => MainCamera.ScreenToWorldPoint(new Vector3(0, height));
    public static Vector3 getLeftBottomPoint() => MainCamera.ScreenToWorldPoint(new Vector3(0, 0));
    public static Vector3 getRightTopPoint() => MainCamera.ScreenToWorldPoint(new Vector3(width, height));

    /// <summary>
    /// These return the screen edges in world X, limited to ±9.6. A 19.2 × 10.8 area is 16:9; the
    /// 21:9 variants use ±12.8 and Y uses ±5.4.
    /// </summary>
    public static float getMinX16x9() => Mathf.Max(getLeftBottomPoint().x, -9.6f);
    public static float getMaxX16x9() => Mathf.Min(getRightTopPoint().x, 9.6f);
    public static float getMinX() => !ConfigConstants.SupportRatio21x9() ? getMinX16x9() : getMinX21x9();
    public static float getMaxX() => !ConfigConstants.SupportRatio21x9() ? getMaxX16x9() : getMaxX21x9();


    
    private static float getMinX21x9() => Mathf.Max(getLeftBottomPoint().x, -12.8f);
    public static float getMaxX21x9() => Mathf.Min(getRightTopPoint().x, 12.8f);
    public static float getMaxY() => Mathf.Min(getRightTopPoint().y, 5.4f);
    public static float getMinY() => Mathf.Max(getLeftBottomPoint().y, -5.4f);
        
    public static float getClampedX(float centerX, float windowWidth) => getClampedX(centerX, windowWidth, getMinX(), getMaxX());
    
    /// <summary>
    /// Keeps the window inside [minX, maxX]. With limits ±9.6, width 4 and center 9, the cap 7.6
    /// wins. If the window is wider than the range, say width 20, the cap -0.4 is replaced by the
    /// floor 0.4, so the lower bound takes priority.
    /// </summary>
    public static float getClampedX(float centerX, float windowWidth, float minX, float maxX) {
        
        var halfSize = windowWidth / 2;
        var clampedX = maxX - halfSize;
        if (clampedX > centerX) clampedX = centerX;
        var minimalCenter = minX  + halfSize;
        if (clampedX < minimalCenter) clampedX = minimalCenter;
        return clampedX;
    }

    public static float getClampedY(float centerY, float windowHeight) {

        var halfHeight = windowHeight / 2;
        var clampedY = getRightTopPoint().y - halfHeight;
        if (clampedY > centerY) clampedY = centerY;
        var minimalCenter = getLeftBottomPoint().y  + halfHeight;
        if (clampedY < minimalCenter) clampedY = minimalCenter;
        return clampedY;
    }

    public static Bounds getViewportBounds(Camera camera, Vector3 screenPosition1, Vector3 screenPosition2) {
        var v1 = MainCamera.ScreenToViewportPoint(screenPosition1);
        var v2 = MainCamera.ScreenToViewportPoint(screenPosition2);
        var min = Vector3.Min(v1, v2);
        var max = Vector3.Max(v1, v2);
        min.z = camera.nearClipPlane;
        max.z = camera.farClipPlane;

        var bounds = new Bounds();
        bounds.SetMinMax(min, max);
        return bounds;
    }

    /// <summary>
    /// Changes the size by amount, clamped to 1..500, and moves the camera toward zoomTowards by
    /// the fraction of size removed, so that point keeps its screen position. For example, size 10
    /// and amount 2 give size 8 and a move of 0.2 of the way. A negative amount zooms out; if the
    /// clamp leaves the size unchanged, nothing moves.
    /// </summary>
    public static void zoomOrthoCameraByPoint(Camera camera, Vector3 zoomTowards, float amount)
    {
        var newSize = camera.orthographicSize;
        var oldSize = newSize;
        newSize -= amount;
        if (newSize < 1f) newSize = 1f;
        else if (newSize > 500f) newSize = 500f;
        if (NIMathUtils.equal(oldSize, newSize)) return;

        amount = oldSize - newSize;
        var multiplier = 1.0f / oldSize * amount;
        var transform = camera.transform;
        var cameraTransformPosition = transform.position;
        var cameraDelta = zoomTowards - cameraTransformPosition;
        cameraTransformPosition += cameraDelta * multiplier;
        transform.position = cameraTransformPosition;
        camera.orthographicSize = newSize;
    }
}
}
