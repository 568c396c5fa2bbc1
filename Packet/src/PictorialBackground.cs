/*
 * Shows either a live camera feed or a still picture in a RawImage, and sizes, rotates and mirrors
 * the object to match. Init must run first to record whether camera permission and a device exist.
 * The webcam texture is created lazily on first access, which also sets isInit. ShowCamera and
 * ShowTexture switch modes through IsImage, and the Texture setter lays out pictures while Update
 * recomputes the camera crop and rotation every frame. Fini stops and drops the webcam so that a
 * later access builds a new one.
 */
using UnityEngine;
using UnityEngine.UI;
using ImageAndVideoPicker;

public class PictorialBackground : MonoBehaviour
{
    [SerializeField]
    RawImage rawImage;
    /// <summary>
    /// Set only by Init; when it is false, the webcam getter returns null and the camera paths do
    /// nothing.
    /// </summary>
    private bool hasDeviceCamera;

    public bool IsImage { get; private set; }

    public ImageOrientation imgOrientation { get; private set; }
    Texture texture;
    /// <summary>
    /// Assigning lays out the RawImage for pictures; for the camera it only swaps the texture and
    /// recentres, because Update handles the camera layout.
    /// </summary>
    Texture Texture
    {
        get
        {
            return texture;
        }
        set
        {
            texture = value;
            if (IsImage)
            {
                // The target box is 1080x1920 for up/down orientations and 1920x1080 for
                // left/right ones, since those pictures are turned 90 degrees below.
                float screenSize_x = 1080;
                float screenSize_y = 1920;
                if (imgOrientation == ImageOrientation.ImageOrientation_Up || imgOrientation == ImageOrientation.ImageOrientation_Down || imgOrientation == ImageOrientation.ImageOrientation_UpMirrored || imgOrientation == ImageOrientation.ImageOrientation_DownMirrored)
                {
                    screenSize_x = 1080;
                    screenSize_y = 1920;
                }
                else
                {
                    screenSize_x = 1920;
                    screenSize_y = 1080;
                }
                //越界了需要缩放
                if (value.width > screenSize_x && value.height > screenSize_y ||
                    value.width < screenSize_x || value.height < screenSize_y)
                {
                    float wScale = value.width / screenSize_x;
                    float hScale = value.height / screenSize_y;
                    if (wScale < hScale)
                        rawImage.rectTransform.sizeDelta = new Vector2(value.width / (float)wScale, value.height / (float)wScale);
                    else
                        rawImage.rectTransform.sizeDelta = new Vector2(value.width / (float)hScale, value.height / (float)hScale);
                }
                else
                    rawImage.rectTransform.sizeDelta = new Vector2(value.width, value.height);

                // Pictures show the whole texture; the camera path crops through uvRect instead.
                rawImage.uvRect = new Rect(0, 0, 1, 1);

                // Rotation depends only on orientation; mirroring is applied separately below as a
                // negative scale.
                switch (imgOrientation)
                {
                    case ImageOrientation.ImageOrientation_Right:
                    case ImageOrientation.ImageOrientation_RightMirrored:
                        transform.localEulerAngles = new Vector3(0, 0, 90);
                        break;
                    case ImageOrientation.ImageOrientation_Left:
                    case ImageOrientation.ImageOrientation_LeftMirrored:
                        transform.localEulerAngles = new Vector3(0, 0, -90);
                        break;
                    case ImageOrientation.ImageOrientation_Down:
                    case ImageOrientation.ImageOrientation_DownMirrored:
                        transform.localEulerAngles = new Vector3(0, 0, 180);
                        break;
                    default:
                        transform.localEulerAngles = new Vector3(0, 0, 0);
                        break;
                }

                switch (imgOrientation)
                {
                    case ImageOrientation.ImageOrientation_LeftMirrored:
                    case ImageOrientation.ImageOrientation_RightMirrored:
                        transform.localScale = new Vector3(1f, -1f, 1f);
                        break;
                    case ImageOrientation.ImageOrientation_UpMirrored:
                    case ImageOrientation.ImageOrientation_DownMirrored:
                        transform.localScale = new Vector3(-1f, 1f, 1f);
                        break;
                    default:
                        transform.localScale = new Vector3(1f, 1f, 1f);
                        break;
                }
            }
            rawImage.texture = value;
            transform.localPosition = new Vector3(0f, 0f, transform.localPosition.z);
        }
    }

    public void Init()
    {
        bool isPermission = PhoneInterface.nativeProvider.CheckPermission(NativeProvider.PermissionType.CAMERA);
        hasDeviceCamera = isPermission && !WebCamTexture.devices.IsNullOrEmpty();
    }

    /// <summary>
    /// True from the moment the webcam texture is created until Fini; it gates OnEnable, OnDisable
    /// and Update.
    /// </summary>
    private bool isInit = false;
    WebCamTexture _webCamTexture;
    WebCamTexture webCamTexture
    {
        get
        {
            if (_webCamTexture == null && hasDeviceCamera)
            {
                isInit = true;
                WebCamDevice[] devices = WebCamTexture.devices;
                string deviceName = string.Empty;
                // Keeps the last device that is not front-facing; if there is none, the name stays
                // empty.
                for (int i = 0; i < devices.Length; ++i)
                {
                    if (!devices[i].isFrontFacing)
                    {
                        deviceName = devices[i].name;
                    }
                }
                _webCamTexture = new WebCamTexture(deviceName, 1024, 1024);
            }
            return _webCamTexture;
        }
    }

    /// <summary>
    /// Pauses the feed while the object is disabled, and OnEnable resumes it, but only in camera
    /// mode after creation.
    /// </summary>
    private void OnDisable()
    {
        if (!IsImage && isInit)
        {
            TurnoffCamera();
        }
    }


    private void OnEnable()
    {
        if (!IsImage && isInit)
        {
            TurnonCamera();
        }
    }

    void Update()
    {
        if (!IsImage && isInit)
        {
            // A rotation of 0 or 180 keeps a portrait box, while 90 or 270 switches it to
            // landscape.
            if (webCamTexture.videoRotationAngle % 180 == 0)
                rawImage.rectTransform.sizeDelta = new Vector2(1080, 1920);
            else
                rawImage.rectTransform.sizeDelta = new Vector2(1920, 1080);

            float ratio_screen = rawImage.rectTransform.sizeDelta.x / rawImage.rectTransform.sizeDelta.y;
            int width = webCamTexture.width;
            int height = webCamTexture.height;
            float ratio_cam = (float)width / (float)height;

            // Crops the camera frame to the box's aspect ratio, centred. Example: a 1080x1920 box
            // (0.5625) and a 1280x720 camera (1.778) give x 0.342 and width 0.316, so the middle
            // strip is shown. A taller camera crops vertically using the inverted ratios.
            if (ratio_cam > ratio_screen)
                rawImage.uvRect = new Rect((ratio_cam - ratio_screen) / 2 / ratio_cam, 0, ratio_screen / ratio_cam, 1);
            else
            {
                float ratio_cam_new = 1 / ratio_cam;
                float ratio_screen_new = 1 / ratio_screen;
                rawImage.uvRect = new Rect(0, (ratio_cam_new - ratio_screen_new) / 2 / ratio_cam_new, 1, ratio_screen_new / ratio_cam_new);
            }
            
            // Counter-rotates by the reported video angle.
            transform.localEulerAngles = new Vector3(0, 0, -webCamTexture.videoRotationAngle);
        }
    }

    void TurnonCamera()
    {
        if (hasDeviceCamera)
        {
            if (!webCamTexture.isPlaying)
            {
                webCamTexture.Play();
            }
        }
        // With IsImage false, this only assigns the texture, which is null when no camera exists.
        Texture = webCamTexture;
    }

    void TurnoffCamera()
    {
        if (hasDeviceCamera && webCamTexture.isPlaying)
        {
            webCamTexture.Pause();
        }
        rawImage.texture = null;
    }

    public void ShowCamera()
    {
        IsImage = false;
        if (hasDeviceCamera)
        {
            TurnonCamera();
        }
    }

    /// <summary>
    /// Turns the camera off first so rawImage is cleared, then sets IsImage and the orientation
    /// before Texture, because the setter reads both.
    /// </summary>
    public void ShowTexture(Texture2D texture, ImageOrientation imgOrientation)
    {
        TurnoffCamera();
        IsImage = true;
        this.imgOrientation = imgOrientation;
        Texture = texture;
    }

    /// <summary>
    /// Adds 90 degrees to the current z angle, and OnClickRotateRight subtracts 90; neither changes
    /// the mirroring.
    /// </summary>
    public void OnClickRotateLeft()
    {
        transform.localEulerAngles = new Vector3(0, 0, transform.localEulerAngles.z + 90f);
    }

    public void OnClickRotateRight()
    {
        transform.localEulerAngles = new Vector3(0, 0, transform.localEulerAngles.z - 90f);
    }

    /// <summary>
    /// Pauses, then stops and discards the webcam. Clearing isInit keeps Update away from it and
    /// lets the next access create a fresh one.
    /// </summary>
    public void Fini()
    {
        if (isInit)
        {
            isInit = false;
            TurnoffCamera();
            if (_webCamTexture != null)
            {
                webCamTexture.Stop();
            }
            _webCamTexture = null;
        }
        IsImage = false;
    }
}
