using System;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Тряска объекта с RectTransform (например фона Canvas).
///
/// Как прицепить:
///   1) Добавь этот скрипт на объект с RectTransform.
///      Тряска сдвигает `anchoredPosition` и после неё возвращает исходную позицию.
///   2) Откуда угодно: GetComponent<ShakeCamera>().Shake(ShakeCamera.ShakeProfile.Wrong);
///      или Shake(new ShakeCamera.ShakeSettings { duration = 0.8f, strength = 15f });
///
/// Настройки в инспекторе (ShakeSettings):
///   duration   — длительность в секундах
///   strength   — амплитуда в пикселях
///   vibrato    — сколько «дёрганий» за duration
///   randomness — разброс направления (0–180)
///   fadeOut    — затухает ли тряска к концу длительности
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class ShakeCamera : MonoBehaviour
{
    [Serializable]
    public class ShakeSettings
    {
        public float duration = 0.35f;
        public float strength = 20f;
        public int vibrato = 24;
        [Range(0f, 180f)] public float randomness = 90f;
        public bool fadeOut = true;
    }

    public enum ShakeProfile
    {
        Light,
        Wrong,
        Explode
    }

    // ------------------------------------------------------------------
    // Настройки по умолчанию — можно крутить прямо в инспекторе.

    [Header("Профили тряски")]
    public ShakeSettings light = new ShakeSettings { duration = 0.15f, strength = 8f, vibrato = 16 };
    public ShakeSettings wrong = new ShakeSettings { duration = 0.35f, strength = 20f, vibrato = 24 };
    public ShakeSettings explode = new ShakeSettings { duration = 0.65f, strength = 34f, vibrato = 28 };

    [Header("Прочее")]
    [Tooltip("Сдвигать по X, Y или обоим осям.")]
    public bool shakeX = true;
    public bool shakeY = true;

    // ------------------------------------------------------------------

    private RectTransform rt;
    private Tween currentShake;
    private Vector3 posStart;
    public bool textOrNo;

    private void Start()
    {
        rt = GetComponent<RectTransform>();
        // textOrNo picks world position or local position as the rest point; the reset writes it
        // back in the same space.
        if(textOrNo) posStart = rt.position;
        else posStart = rt.localPosition;
    }

    /// <summary>Стандартная тряска по заданному профилю.</summary>
    public void Shake(ShakeProfile profile)
    {
        ShakeSettings s = GetSettings(profile);
        // Unknown profiles fall back to the Wrong settings in GetSettings.
        Shake(s.duration, s.strength, s.vibrato, s.randomness, s.fadeOut);
    }

    /// <summary>Тряска с кастомными настройками.</summary>
    public void Shake(ShakeSettings s)
    {
        Shake(s.duration, s.strength, s.vibrato, s.randomness, s.fadeOut);
    }

    /// <summary>Явный тайминг — для редких случаев, не через профиль.</summary>
    public void Shake(float duration, float strength, int vibrato, float randomness = 90f, bool fadeOut = true)
    {
        // rt is set in Start, so shakes requested before Start are ignored.
        if (rt == null) return;
        // Stopping first returns the object to posStart, so overlapping shakes don't stack
        // offsets.
        StopShake();

        // A zero component removes that axis from the strength vector; for example, shakeY off
        // with strength 20 gives (20, 0, 0).
        Vector3 mask = new Vector3(shakeX ? 1f : 0f, shakeY ? 1f : 0f, 0f);
        currentShake = rt.DOShakeAnchorPos(
            duration,
            new Vector3(strength * mask.x, strength * mask.y, 0f),
            vibrato, randomness, false, fadeOut
        ).OnComplete(() =>
        {
            // страхуемся: после тряски позиция должна быть ровно исходной
            if (rt != null) { if (textOrNo) rt.position = posStart; else rt.localPosition = posStart; }
            currentShake = null;
        });
    }

    public void StopShake()
    {
        if (currentShake != null)
        {
            currentShake.Kill();
            currentShake = null;
        }
        // The reset runs even when no shake is active, so calling StopShake always snaps the
        // object to posStart.
        if (rt != null) { if (textOrNo) rt.position = posStart; else rt.localPosition = posStart; }
    }

    private ShakeSettings GetSettings(ShakeProfile p)
    {
        switch (p)
        {
            case ShakeProfile.Light:   return light;
            case ShakeProfile.Wrong:   return wrong;
            case ShakeProfile.Explode: return explode;
        }
        return wrong;
    }

    private void OnDisable()
    {
        // при выключении объекта возвращаем всё на место
        StopShake();
    }
}
