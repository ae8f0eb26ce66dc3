/*
 * Runs a swipeable shop carousel of hammer skins and handles unlocking them. `Update` turns drag
 * input into a scroll speed, moves a scroll value and snaps it to the nearest skin. It then lays
 * out a fixed set of image slots around that skin, and the centre skin becomes the selection and
 * drives the hammer sprite and the use button. The unlock methods set `unlocked` flags, save them
 * through `PlayerData`, keep the pool of locked indices in step and report a full collection once.
 * `Init` caches components and builds the slot and pool arrays, so each public entry point runs it
 * first when it may be called before `Start`.
 */
using System.Collections.Generic;
using UnityEngine;
using Firebase.Analytics;
using UnityEngine.UI;

namespace Global
{
    public class ShopContainer : MonoBehaviour
    {
        /// <summary>
        /// Assigned in `Awake`, so it refers to whichever instance woke last.
        /// </summary>
        public static ShopContainer Instance;

        /// <summary>
        /// Scales the accumulated swipe into extra scroll speed each frame while dragging.
        /// </summary>
        [SerializeField] private float m_sideDrag = 0.01f;

        [SerializeField] private Animator m_animator;

        [SerializeField] SpriteRenderer m_hammerRenderer;

        [SerializeField] private HammerSkin[] m_skins;

        /// <summary>
        /// `m_selectedSkin` is the index of the skin at the carousel centre and changes every shop
        /// frame, even to locked skins; `m_currentSkinIndex` is updated only when the centre skin
        /// is unlocked.
        /// </summary>
        private int m_selectedSkin;
        private int m_currentSkinIndex;

        [SerializeField] RectTransform m_sunbornFx;
        private Image m_sunbornFxImage;
        private Vector3 m_sunbornFxScale;

        private bool m_sunbornUnlocked;

        [SerializeField] Transform m_sunbornParticles;
        private GameObject m_sunbornParticlesObj;
        private ParticleSystem m_sunbornParticleSystem;

        [SerializeField] Image[] m_images;
        [SerializeField] Sprite m_lockedState;
        [SerializeField] Sprite m_sunbornLockedState;

        [SerializeField] Image m_buttonIconImage;
        [SerializeField] Sprite m_useButtonIcon;
        [SerializeField] Sprite m_lockedButtonIcon;
        Color m_buttonIconColor;

        /// <summary>
        /// Indices of locked skins other than the Sunborn skin; this is the pool for random
        /// unlocks, built in `Init` and shrunk as items unlock.
        /// </summary>
        List<int> m_lockedItemIndices;

        /// <summary>
        /// Parallel to `m_images`; `m_imageSkinIndices[i]` is the skin shown in slot i, and a value
        /// outside `m_skins` means the slot is hidden.
        /// </summary>
        RectTransform[] m_imageTransforms;
        int[] m_imageSkinIndices;

        bool m_dragEnabled;

        int m_activeIndex;
        /// <summary>
        /// Measured in the same units as `m_itemDistance`: skin k sits at the centre when
        /// `m_scrollValue` equals k times `m_itemDistance`; `m_scrollSpeed` is added to it once per
        /// frame.
        /// </summary>
        float m_scrollValue;
        float m_scrollSpeed;
        /// <summary>
        /// Net horizontal drag since the press, clamped to ±50 in `Update`.
        /// </summary>
        float m_accumulatedSwipe;

        bool m_initialized;

        Vector3 m_mousePosition;
        [SerializeField, Range(0, 100)] private float m_itemDistance;
        [SerializeField] private float m_scrollDrag;
        [SerializeField] private float m_maxScrollSpeed;
        [SerializeField, Range(0, 2)] private float m_maxScale;
        [SerializeField, Range(0, 2)] private float m_minScale;
        [SerializeField] private float m_scrollFriction;

        /// <summary>
        /// The slot currently showing the Sunborn skin, or null when no slot shows it; `Update`
        /// makes the particles follow its x position.
        /// </summary>
        RectTransform m_sunbornSlot;

        bool m_useButtonLocked;

        bool m_usingSunborn;

        /// <summary>
        /// `SunbornUID` marks the special skin, and `Init` stores that skin's array position in
        /// `SunbornIndex`.
        /// </summary>
        private static int SunbornUID = 100;
        private static int SunbornIndex = -1;

        Dictionary<string, object> m_unlockReportDictionary;

        [System.Serializable]
        public class HammerSkin
        {
            public string name;
            public int uid;
            public Sprite sprite;
            public bool unlocked;
            public Color spriteColor = Color.black;
            public int specialColorID = -1;
        }

        void Awake () {
            Instance = this;
        }

        /// <summary>
        /// Counts every unlocked skin, Sunborn included; for example, 3 of 12 gives 25. A full set
        /// returns exactly 100 instead of a computed float.
        /// </summary>
        public float GetPercentUnlocked () {

            int totalUnlocked = 0;
            for (int i = 0; i < m_skins.Length; i++)
            {
                if (m_skins[i].unlocked) totalUnlocked += 1;
            }

            if (totalUnlocked == m_skins.Length) return 100;

            return (totalUnlocked / (float)m_skins.Length) * 100f;
        }

        /// <summary>
        /// Skips the Sunborn skin, matching the pool that `UnlockRandomLockedItem` draws from.
        /// </summary>
        public bool HasAnyLockedItems () {
            for (int i = 0; i < m_skins.Length; i++)
            {
                if (!m_skins[i].unlocked && m_skins[i].uid != SunbornUID) return true;
            }

            return false;
        }

        public bool IsUsingSunborn () {
            return m_usingSunborn;
        }

        /// <summary>
        /// Does nothing when the uid is absent or its skin is still locked; otherwise it updates
        /// the hammer sprite and saves the choice.
        /// </summary>
        public void SelectSkin (int uid) {
            for (int i = 0; i < m_skins.Length; i++)
            {
                if (m_skins[i].uid == uid && m_skins[i].unlocked)
                {
                    m_selectedSkin = i;
                    m_currentSkinIndex = i;
                    m_hammerRenderer.sprite = m_skins[i].sprite;
                    m_hammerRenderer.color = m_skins[i].spriteColor;
                    
                    PlayerData.SelectedHammerUID = uid;
                    PlayerData.SaveSelectedHammerUID();

                    if (uid == SunbornUID) {
                        m_usingSunborn = true;
                    } else {
                        m_usingSunborn = false;
                    }

                    break;
                }
            }
        }

        public HammerSkin[] GetSkinArrayReference () {
            return m_skins;
        }

        /// <summary>
        /// Needs `SunbornIndex`, which only `Init` sets, so `Init` is forced first. The locked pool
        /// is left alone because Sunborn is never in it.
        /// </summary>
        public HammerSkin UnlockSunborn () {
            if (!m_initialized) Init();

            m_skins[SunbornIndex].unlocked = true;
            PlayerData.SaveUnlockedSkin(m_skins[SunbornIndex].uid);

            CheckIfAllUnlockedAndReport();

            return m_skins[SunbornIndex];
        }

        /// <summary>
        /// Checks every skin, Sunborn included; the PlayerPrefs key keeps the event to one report
        /// across sessions.
        /// </summary>
        void CheckIfAllUnlockedAndReport () {
            bool allUnlocked = true;
            for (int i = 0; i < m_skins.Length; i++)
            {
                if (!m_skins[i].unlocked) {
                    allUnlocked = false;
                    break;
                }
            }

            if (allUnlocked && !PlayerPrefs.HasKey("ReportedAllUnlocked")) {
                FirebaseAnalytics.LogEvent("AllHammers_Unlocked", new Parameter[] {
                    new Parameter("hours_playing", (float)PlayerData.TimePlaying.TotalHours)
                });
                PlayerPrefs.SetInt("ReportedAllUnlocked", 1);
            }
        }

        /// <summary>
        /// Picks a pool entry at random and removes it before checking it. For example, with pool
        /// [2,5,7] and a roll of 1, skin 5 is unlocked and the pool becomes [2,7]. An entry already
        /// unlocked by another path is dropped and null is returned.
        /// </summary>
        public HammerSkin UnlockRandomLockedItem () {
            
            if (!m_initialized) Init();

            if (m_lockedItemIndices.Count > 0) {
                int roll = Mathf.Clamp(Random.Range(0, m_lockedItemIndices.Count), 0, m_lockedItemIndices.Count - 1);
            
                int hammerIndex = m_lockedItemIndices[roll];
                m_lockedItemIndices.RemoveAt(roll);
                HammerSkin skin = m_skins[hammerIndex];
                

                if (!skin.unlocked) {
                    FirebaseAnalytics.LogEvent("Hammer_Unlocked", new Parameter[] {
                        new Parameter("uid", skin.uid.ToString())
                    });

                    PlayerData.SaveUnlockedSkin(skin.uid);

                    skin.unlocked = true;

                    CheckIfAllUnlockedAndReport();

                    return skin;
                }
            }

            

            return null;
        }

        /// <summary>
        /// Unlocks the first locked skin in array order; unlike the random pool, this can include
        /// Sunborn.
        /// </summary>
        public HammerSkin UnlockNextLockedItem () {

            if (!m_initialized) Init();

            for (int i = 0; i < m_skins.Length; i++)
            {
                HammerSkin skin = m_skins[i];

                if (!skin.unlocked) {
                    PlayerData.SaveUnlockedSkin(skin.uid);
                    skin.unlocked = true;
                    // `List.Remove` takes the skin index as a value to find, not as a position in
                    // the list.
                    m_lockedItemIndices.Remove(i);

                    CheckIfAllUnlockedAndReport();

                    return skin;
                }
            }

            return null;
        }

        /// <summary>
        /// Records the press position, so the first drag delta in `Update` is measured from it.
        /// </summary>
        public void StartDrag () {
            m_dragEnabled = true;
            m_mousePosition = Input.mousePosition;
            m_accumulatedSwipe = 0;
        }

        public void StopDrag () {
            m_dragEnabled = false;
            m_accumulatedSwipe = 0;
        }

        /// <summary>
        /// Requires the serialized references to be assigned. Slot i starts out mapped to skin i
        /// until the first layout pass reassigns it.
        /// </summary>
        void Init () {

            m_sunbornFxImage = m_sunbornFx.GetComponent<Image>();
            m_sunbornFxScale = m_sunbornFx.localScale;
            m_sunbornParticlesObj = m_sunbornParticles.gameObject;
            m_sunbornParticleSystem = m_sunbornParticlesObj.GetComponent<ParticleSystem>();

            m_initialized = true;

            m_activeIndex = 0;

            
            
            m_imageTransforms = new RectTransform[m_images.Length];
            m_imageSkinIndices = new int[m_images.Length];
            for (int i = 0; i < m_imageTransforms.Length; i++)
            {
                m_imageTransforms[i] = m_images[i].rectTransform;
                m_imageSkinIndices[i] = i;
            }

            m_lockedItemIndices = new List<int>(m_skins.Length);

            for (int i = 0; i < m_skins.Length; i++)
            {
                if (m_skins[i].uid == SunbornUID) SunbornIndex = i;
                if (!m_skins[i].unlocked && m_skins[i].uid != SunbornUID) m_lockedItemIndices.Add(i);
            }
        }

        void Start () {
            if (!m_initialized) Init();
        }

        /// <summary>
        /// Maps slots around the nearest skin. For example, with 5 slots `halfWay` is 2, and a
        /// scroll of 3.4 item distances rounds to skin 3, so the slots show skins 1 to 5. Slots
        /// past either end are disabled. Unlocked slots take the skin's colour but keep their
        /// current alpha, and locked slots turn black with alpha kept.
        /// </summary>
        void UpdateImages () {

            int skinIndex = Mathf.RoundToInt(m_scrollValue / m_itemDistance);

            int halfWay = m_imageSkinIndices.Length / 2;
            bool isSunborn = false;
            for (int i = 0; i < m_imageSkinIndices.Length; i++)
            {
                bool fx = false;

                int delta = i - halfWay;
                int newIndex = skinIndex + delta;

                m_imageSkinIndices[i] = newIndex;

                if (newIndex >= 0 && newIndex < m_skins.Length) {

                    if (m_skins[newIndex].uid == SunbornUID) {
                        fx = true;
                        isSunborn = true;
                        m_sunbornSlot = m_imageTransforms[i];
                    }

                    m_images[i].enabled = true;
                    if (m_skins[newIndex].unlocked) {

                        if (m_skins[newIndex].uid == SunbornUID) {
                            m_sunbornUnlocked = true;
                        } else {
                            m_sunbornUnlocked = false;
                        }

                        m_images[i].sprite = m_skins[newIndex].sprite;

                        Color c1 = m_images[i].color;
                        Color c2 = m_skins[newIndex].spriteColor;
                        c2.a = c1.a;
                        m_images[i].color = c2;
                    } else {
                        if (m_skins[newIndex].uid == SunbornUID) {
                            m_images[i].sprite = m_sunbornLockedState;
                        } else {
                            m_images[i].sprite = m_lockedState;
                        }

                        Color c = m_images[i].color;
                        c.r = 0;
                        c.g = 0;
                        c.b = 0;
                        m_images[i].color = c;
                    }

                } else {
                    m_images[i].enabled = false;
                }
            }

            // The effect image and particles are toggled only when their state differs, so they
            // are not set again every frame.
            if (isSunborn) {
                if (!m_sunbornFxImage.enabled) m_sunbornFxImage.enabled = true;
                if (!m_sunbornParticlesObj.activeSelf) m_sunbornParticlesObj.SetActive(true);
            } else {
                m_sunbornSlot = null;

                if (m_sunbornFxImage.enabled) m_sunbornFxImage.enabled = false;
                if (m_sunbornParticlesObj.activeSelf) m_sunbornParticlesObj.SetActive(false);
            }
        }

        /// <summary>
        /// Jumps the scroll straight to the selected skin and stops motion, places every slot and
        /// then tweens the slots up from zero scale over 0.1 s: the middle one to `m_maxScale`, the
        /// rest to `m_minScale`. `onComplete` fires after 0.13 s, just after the tweens finish.
        /// </summary>
        public void ShowAllItems (System.Action onComplete) {

            if (!m_initialized) Init();

            m_sunbornParticles.localScale = new Vector3(9.036781f, 9.036781f, 9.036781f);
            // HideAllItems shrinks the effect to zero.
            m_sunbornFx.localScale = m_sunbornFxScale;

            // Re-enables the emission that `HideAllItems` turns off.
            var emission = m_sunbornParticleSystem.emission;
            emission.enabled = true;
            var main = m_sunbornParticleSystem.main;
            main.simulationSpeed = 1.0f;

            // Caches the icon colour that `Update` uses for the use button, both plain and dimmed.
            m_buttonIconColor = GameColor.Current.buttonIcon;

            m_scrollValue = m_selectedSkin * m_itemDistance;

            m_scrollSpeed = 0;

            int skinIndex = Mathf.RoundToInt(m_scrollValue / m_itemDistance);

            int halfWay = m_imageSkinIndices.Length / 2;

            bool showSunbornFx = false;

            for (int i = 0; i < m_imageTransforms.Length; i++)
            {
                m_imageTransforms[i].localScale = Vector3.zero;

                int delta = i - halfWay;
                int newIndex = skinIndex + delta;

                m_imageSkinIndices[i] = newIndex;

                bool isSunborn = false;
                if (newIndex >= 0 && newIndex < m_skins.Length) {
                    m_images[i].enabled = true;

                    if (m_skins[newIndex].uid == SunbornUID) {
                        isSunborn = true;
                        showSunbornFx = true;
                    }

                    if (m_skins[newIndex].unlocked) {
                        m_images[i].sprite = m_skins[newIndex].sprite;
                    } else {

                        if (m_skins[newIndex].uid == SunbornUID) {
                            m_images[i].sprite = m_sunbornLockedState;
                        } else {
                            m_images[i].sprite = m_lockedState;
                        }
                    }

                } else {
                    m_images[i].enabled = false;
                }

                if (i == m_imageTransforms.Length / 2) {
                    LeanTween.scale(m_imageTransforms[i].gameObject, new Vector3(m_maxScale, m_maxScale, m_maxScale), 0.1f);
                } else {
                    LeanTween.scale(m_imageTransforms[i].gameObject, new Vector3(m_minScale, m_minScale, m_minScale), 0.1f);
                }

                Vector2 imagePosition = m_imageTransforms[i].anchoredPosition;
                imagePosition.x = m_itemDistance * m_imageSkinIndices[i] - m_scrollValue;
                m_imageTransforms[i].anchoredPosition = imagePosition;
                if (isSunborn) m_sunbornFx.anchoredPosition = imagePosition;

                // Here the centre slot sits at x 0 and gets alpha 1; the others are at least a
                // full item distance away, clamp to 1 and get the 0.2 floor.
                float distanceToMiddle = (Mathf.Abs(imagePosition.x) / (m_itemDistance * 0.5f));
                distanceToMiddle = Mathf.Clamp01(distanceToMiddle);

                Color unselectedColor = m_images[i].color;
                unselectedColor.a = Mathf.Clamp(1 - distanceToMiddle, 0.2f, 1);
                m_images[i].color = unselectedColor;
            }

            if (showSunbornFx) {
                if (!m_sunbornFxImage.enabled) m_sunbornFxImage.enabled = true;
                
                // Clearing the flag makes `Update` reactivate the particles on the first frame a
                // Sunborn slot is tracked.
                m_sunbornFxPositioned = false;
            } else {
                if (m_sunbornFxImage.enabled) m_sunbornFxImage.enabled = false;
                m_sunbornParticlesObj.SetActive(false);
            }

            LeanTween.delayedCall(0.13f, () => {
                if (onComplete != null) onComplete();
            });
        }

        /// <summary>
        /// Shrinks the Sunborn effect, the particles and all slots to zero over 0.15 s; the images
        /// stay enabled until the next layout.
        /// </summary>
        public void HideAllItems () {

            if (!m_initialized) Init();

            m_sunbornFxPositioned = false;

            var emission = m_sunbornParticleSystem.emission;
            emission.enabled = false;

            LeanTween.scale(m_sunbornParticlesObj, Vector3.zero, 0.15f);

            if (m_sunbornFxImage.enabled) LeanTween.scale(m_sunbornFx.gameObject, Vector3.zero, 0.15f);

            for (int i = 0; i < m_imageTransforms.Length; i++)
            {
                LeanTween.scale(m_images[i].gameObject, Vector3.zero, 0.15f);
            }
        }

        /// <summary>
        /// When locked, it plays the locked animation from its start. Otherwise it saves the centre
        /// skin, which `Update` has already confirmed is unlocked through `m_useButtonLocked`.
        /// </summary>
        public void OnUseButtonDown () {

            if (m_useButtonLocked) {
                m_animator.Play("Locked Click", 0, 0f);
                SFXPlayer.Instance.PlayLocked();
            } else {
                SFXPlayer.Instance.PlayButtonClickBegin();

                PlayerData.SelectedHammerUID = m_skins[m_selectedSkin].uid;
                PlayerData.SaveSelectedHammerUID();
                m_usingSunborn = m_skins[m_selectedSkin].uid == SunbornUID;
            }
        }

        /// <summary>
        /// Leaves the shop only when unlocked; saving the choice happens in `OnUseButtonDown`.
        /// </summary>
        public void OnUseButtonClicked () {
            if (!m_useButtonLocked) {
                MenuManager.Instance.OnShopToMainMenu();
            }
        }

        bool m_sunbornFxPositioned;

        /// <summary>
        /// Does nothing outside the shop state or during a menu transition. `deltaTimeDynamic`
        /// scales rates to 60 fps frames, so at 30 fps it is 2.
        /// </summary>
        void Update() {

            float deltaTimeDynamic = Time.deltaTime * 60;

            if (GameCore.Instance.GetState() != GameCore.GameState.Shop ||
                MenuManager.Instance.IsInTransition())
            return;

            if (m_dragEnabled) {
                Vector3 mPos = Input.mousePosition;
                float mouseDelta = (mPos.x - m_mousePosition.x);

                // While the press is held, the clamped accumulated swipe keeps pushing in the
                // swipe direction. Both speed terms are subtracted, so dragging right lowers the
                // scroll value and moves the items right.
                m_accumulatedSwipe = Mathf.Clamp(m_accumulatedSwipe + mouseDelta, -50, 50);

                m_scrollSpeed -= mouseDelta * m_scrollDrag * deltaTimeDynamic;
                m_scrollSpeed -= m_accumulatedSwipe * m_sideDrag * deltaTimeDynamic;
                m_scrollSpeed = Mathf.Clamp(m_scrollSpeed, -m_maxScrollSpeed, m_maxScrollSpeed);
                m_mousePosition = mPos;
            } else {
                m_scrollSpeed = Mathf.Lerp(m_scrollSpeed, 0, deltaTimeDynamic * m_scrollFriction);
            }

            Vector2 destination = m_imageTransforms[0].anchoredPosition;
            Vector3 scale = Vector3.one;


            float maxDistance = m_itemDistance * (m_skins.Length - 1);

            // Slot assignment uses the scroll value from before this frame's speed is applied.
            UpdateImages();

            // Speeds at or below 0.5 leave the value alone, and the snap below takes over.
            if (Mathf.Abs(m_scrollSpeed) > 0.5f) {
                m_scrollValue += m_scrollSpeed;
            }

            int skinIndex = Mathf.RoundToInt(m_scrollValue / m_itemDistance);
            // Clamped because the scroll can overshoot either end before the rubber-band pull
            // below brings it back.
            skinIndex = Mathf.Clamp(skinIndex, 0, m_skins.Length - 1);

            // Plays the switch sound each time the centre skin changes.
            if (skinIndex != m_selectedSkin) {
                SFXPlayer.Instance.PlayShopSwitchItem();
            }

            m_selectedSkin = skinIndex;

            if (m_skins[skinIndex].unlocked) {
                m_currentSkinIndex = skinIndex;
                m_hammerRenderer.sprite = m_skins[m_selectedSkin].sprite;
                m_hammerRenderer.color = m_skins[m_selectedSkin].spriteColor;
                m_buttonIconImage.sprite = m_useButtonIcon;
                m_buttonIconImage.color = m_buttonIconColor;

                m_useButtonLocked = false;
            } else {
                m_buttonIconImage.sprite = m_lockedButtonIcon;
                // Locked skins show the lock icon at 20% of the button colour but fully opaque.
                Color c = m_buttonIconColor * 0.2f;
                c.a = 1;
                m_buttonIconImage.color = c;

                m_useButtonLocked = true;
            }

            // Once the scroll is released and slow, it eases toward the nearest item by 9% of the
            // gap per 60 fps frame.
            if (!m_dragEnabled && Mathf.Abs(m_scrollSpeed) <= 0.5f) {
                m_scrollValue = Mathf.Lerp(m_scrollValue, skinIndex * m_itemDistance, Time.deltaTime * 60 * 0.09f);
            }

            // Overscroll past either end is pulled back by 30% of the excess per 60 fps frame.
            if (m_scrollValue < 0) {
                m_scrollValue = Mathf.Lerp(m_scrollValue, 0, Time.deltaTime * 60 * 0.3f);
            }

            if (m_scrollValue > maxDistance) {
                m_scrollValue = Mathf.Lerp(m_scrollValue, maxDistance, Time.deltaTime * 60 * 0.3f);
            }

            for (int i = 0; i < m_imageTransforms.Length; i++)
            {
                RectTransform image = m_imageTransforms[i];
                Image imagesprite = m_images[i];

                // For example, with an item distance of 50, a slot showing skin 4 and a scroll of
                // 180, x is 20. `distanceToMiddle` is then 20/25 = 0.8, so the scale is 20% of the
                // way from min to max and the alpha eases toward the 0.2 floor.
                destination.x = m_itemDistance * m_imageSkinIndices[i] - m_scrollValue;

                float distanceToMiddle = (Mathf.Abs(destination.x) / (m_itemDistance * 0.5f));
                distanceToMiddle = Mathf.Clamp01(distanceToMiddle);
                scale.x = Mathf.Lerp(m_minScale, m_maxScale, 1 - distanceToMiddle);
                scale.y = scale.x;

                Color unselectedColor = imagesprite.color;
                unselectedColor.a = Mathf.Lerp(unselectedColor.a, Mathf.Clamp(1 - distanceToMiddle, 0.2f, 1), Time.deltaTime * 60 * 0.3f);
                imagesprite.color = unselectedColor;

                image.anchoredPosition = destination;
                image.localScale = scale;
            }

            // The particles' x follows the Sunborn slot, and they are activated only once per
            // show.
            if (m_sunbornSlot != null) {
                if (!m_sunbornFxPositioned) {
                    m_sunbornFxPositioned = true;

                    if (!m_sunbornParticlesObj.activeSelf) m_sunbornParticlesObj.SetActive(true);
                }

                Vector3 sunbornPos = m_sunbornParticles.localPosition;
                sunbornPos.x = m_sunbornSlot.anchoredPosition.x;
                m_sunbornParticles.localPosition = sunbornPos;
            }
        }
    }
}
