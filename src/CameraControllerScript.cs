using DG.Tweening;
using UnityEngine;

public class CameraControllerScript : MonoBehaviour
{
    Tween _moveTween;
    Tween _rotateTween;

    public void MoveCamera(Transform target, float time)
    {
        // A new target replaces the move still running towards the last one.
        if (_moveTween != null)
        {
            _moveTween.Kill();
            _rotateTween.Kill();
        }
        _moveTween = transform.DOMove(target.position, time);
        _rotateTween = transform.DORotate(target.eulerAngles, time);
    }
}
