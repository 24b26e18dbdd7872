/*
 * Runs an endless coroutine that advances a time-of-day value on a cycle of 0 to 4, hands it to
 * SetTimeOfTheDay and updates materials over several frames. Headlight and inside-light events
 * fire only when IsTimeToLight or IsTimeToInsideLight changes from the cached result.
 */
using System.Collections;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.Events;

public partial class controls : MonoBehaviour, IDataPersistence
{
    private IEnumerator TimeOfTheDayCoroutine()
    {
        float checkTime = 2.0f;
        // Half of checkTime is waited twice per loop, so one step takes about two seconds plus the
        // frames spent on materials.
        WaitForSeconds waitTime = new WaitForSeconds(checkTime * 0.5f);
        SetMaterialsByTimeOfDay(timeOfDay, true);
        bool _isTimeToLight = IsTimeToLight();
        bool _isTimeToInsideLight = IsTimeToInsideLight();
        if (loadedFromSave)
        {
            TurnOnOffHeadLightsEvent.Invoke();
            TurnOnOffInsideLightsEvent.Invoke();
        }
        for (; ; )
        {
            // Values within 0.5 of 1 or 3 use the sunrise/sunset rate, so 1.2 advances by 2 ×
            // sunriseSunsetDuration.
            if (Mathf.Abs(timeOfDay - 1.0f) < 0.5f || Mathf.Abs(timeOfDay - 3.0f) < 0.5f)
                timeOfDay += checkTime * sunriseSunsetDuration;
            else
                timeOfDay += checkTime * dayNightDuration;
            // Wraps the value, so 4.3 becomes 0.3.
            if (timeOfDay >= 4.0f)
                timeOfDay %= 4.0f;
            SetTimeOfTheDay(timeOfDay);
            yield return waitTime;
            // Calls again once per frame while it returns true.
            while (SetMaterialsByTimeOfDay(timeOfDay, false))
            {
                yield return null;
            }
            yield return null;
            if (_isTimeToLight != IsTimeToLight())
            {
                TurnOnOffHeadLightsEvent.Invoke();
                _isTimeToLight = !_isTimeToLight;
            }
            if (_isTimeToInsideLight != IsTimeToInsideLight())
            {
                TurnOnOffInsideLightsEvent.Invoke();
                _isTimeToInsideLight = !_isTimeToInsideLight;
            }
            yield return waitTime;
        }
    }
}
