/*
 * A dirt pile that takes a fixed number of dig interactions. Each one plays a dig sound and a
 * short shake that sinks the pile further the more uses it has taken. On the use that reaches the
 * limit, the active quest's dig counter in adventure progress rises by one, and CanBeUsed refuses
 * the pile from then on. The base start, stop and interact sounds return NONE; the dig sound is
 * posted from Interact instead.
 */
using System.Collections;
using UnityEngine;

public class DigTrigger : InteractTrigger
{
    private int _numUses = 0;
    private Coroutine _digRoutine;

    [SerializeField] private int _usesToFinish = 3;
    [SerializeField] private Transform _dirtPile = default;
    [SerializeField] private float _shakeTime = 0.4f;
    [SerializeField] private float _numShakes = 3f;
    [SerializeField] private float _shakeForce = 8f;
    [SerializeField] private AnimationCurve _shakeScaleCurve = new AnimationCurve();
    [SerializeField] private ParticleSystem _shakeVFX = default;
    [SerializeField] private float _dropDist = 0.1f;

    public override string GetInteractionName()
    {
        return LocUtils.Translate("Dig");
    }

    public override bool CanBeUsed(PlayerManualInput input)
    {
        return base.CanBeUsed(input) && _numUses < _usesToFinish;
    }

    public override GameSound GetInputStartSound()
    {
        return GameSound.NONE;
    }

    public override GameSound GetInputStopSound()
    {
        return GameSound.NONE;
    }

    public override GameSound GetInteractSound()
    {
        return GameSound.NONE;
    }

    public override Coroutine Interact(PlayerManualInput input)
    {

        base.Interact(input);

        GameSounds.PostEvent(GameSound.SFX_Misc_Dig, gameObject);

        _numUses++;
        // Equality rather than >= makes the counter rise once per pile; the progress key is the
        // quest GameObject's name followed by .DigTriggers.
        if (_numUses == _usesToFinish && AdventureManager.HasQuestInProgress())
        {
            AdventureManager.Progress.SetRelative(AdventureManager.QuestInProgress.gameObject.name + ".DigTriggers", 1);
        }

        if (_digRoutine != null)
        {
            StopCoroutine(_digRoutine);
        }
        _digRoutine = StartCoroutine(DigRoutine());

        // Returns null rather than the routine, so callers do not wait for the shake.
        return null;
    }

    private IEnumerator DigRoutine()
    {
        // Random horizontal axis between right and forward, picked once per dig, so each dig tilts
        // the pile differently.
        Vector3 shakeAxis = Vector3.Lerp(Vector3.right, Vector3.forward, Random.value);

        for (int i = 0; i < _numShakes; ++i)
        {
            _shakeVFX.Play();

            float timer = 0f;
            // Each shake lasts _shakeTime / _numShakes, which is 0.4 / 3 ≈ 0.13 s by default.
            while (timer < _shakeTime / _numShakes)
            {
                timer += Time.deltaTime;
                float alpha = timer / (_shakeTime / _numShakes);

                // Depth reaches (i + 1) * _dropDist * _numUses / _usesToFinish at the end of each
                // shake. With defaults, on the second of three uses, the last shake ends at 3 *
                // 0.1 * 2 / 3 = 0.2 units down.
                _dirtPile.transform.localPosition = ((i + alpha) * _dropDist * _numUses / _usesToFinish) * Vector3.down;
                _dirtPile.transform.localScale = _shakeScaleCurve.Evaluate(alpha) * Vector3.one;

                // Over one shake the angle runs through _numShakes half sine waves, peaking at
                // plus or minus _shakeForce degrees.
                float shakeAngle = Mathf.Sin(alpha * Mathf.PI * _numShakes) * _shakeForce;
                _dirtPile.transform.localRotation = Quaternion.Euler(shakeAxis * shakeAngle);

                yield return null;
            }
        }
    }
}
