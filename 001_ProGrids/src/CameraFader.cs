/// <summary>
/// Registers with CameraManager while enabled and deregisters on disable, whenever a CameraManager
/// exists.
/// </summary>
public class CameraFader : TempFader {
    private void OnEnable() {
        if (CameraManager.DoesExist()) CameraManager.RegisterFader(this);
    }
    protected override void OnDisable() {
        base.OnDisable();
        if (CameraManager.DoesExist()) CameraManager.DeregisterFader(this);
    }
}
