/*
 * Declares the mod's settings as static BepInEx config entries and binds each one in Init, in five
 * numbered sections. Every field is null until Init runs, so any read of .Value has to come after
 * it. The plugin calls Init in Awake before it creates its components. Bind returns the value
 * already stored in the config file when that section and key exist there, and uses the default
 * given here only when they are absent.
 */
using BepInEx.Configuration;

namespace FrogCourier
{
    internal static class FrogConfig
    {
        /// <summary>
        /// Kept as text with default R. Nothing in this class turns it into a key code.
        /// </summary>
        public static ConfigEntry<string> CommandKey;
        public static ConfigEntry<bool> SpawnForOtherPlayers;
        public static ConfigEntry<bool> ShowHud;
        public static ConfigEntry<bool> PlaySounds;
        public static ConfigEntry<float> FrogScale;
        /// <summary>
        /// Declared among the general entries but bound in the same section as CommandKey, with
        /// default T.
        /// </summary>
        public static ConfigEntry<string> RotateKey;

        /// <summary>
        /// The empty-frog speed defaults to 6. CarrySpeedMultiplier (0.78) and
        /// WanderSpeedMultiplier (0.65) are separate factors with their own entries.
        /// </summary>
        public static ConfigEntry<float> FrogSpeed;
        public static ConfigEntry<float> CarrySpeedMultiplier;
        public static ConfigEntry<float> FollowDistance;
        public static ConfigEntry<float> SideOffset;
        public static ConfigEntry<float> WanderRadius;
        public static ConfigEntry<float> WanderSpeedMultiplier;
        /// <summary>
        /// The minimum and maximum are independent entries with defaults 6 and 15. Init binds them
        /// without linking the two.
        /// </summary>
        public static ConfigEntry<float> WanderIntervalMin;
        public static ConfigEntry<float> WanderIntervalMax;

        // Удержание / риск по ходу
        public static ConfigEntry<float> DropChance;
        /// <summary>
        /// The break settings are three separate entries: a base of 0.06, a value-scaled term of
        /// 0.22 and a cap of 0.35. Loss fractions default to 0.30 and 0.55.
        /// </summary>
        public static ConfigEntry<float> BreakChanceBase;
        public static ConfigEntry<float> BreakChanceValueScale;
        public static ConfigEntry<float> BreakChanceMax;
        public static ConfigEntry<float> BreakValueLossMin;
        public static ConfigEntry<float> BreakValueLossMax;
        /// <summary>
        /// DistractionChance (balance section, 0.30) and DistractChance (character section, 0.45)
        /// are separate entries with separate keys, so changing one leaves the other as it was.
        /// </summary>
        public static ConfigEntry<float> DistractionChance;
        public static ConfigEntry<float> HeavyItemSlowdown;
        public static ConfigEntry<float> GiveUpSeconds;
        /// <summary>
        /// The croak interval bounds default to 12 and 34 and are stored as two independent
        /// entries.
        /// </summary>
        public static ConfigEntry<float> CroakIntervalMin;
        public static ConfigEntry<float> CroakIntervalMax;
        public static ConfigEntry<float> DistractChance;
        public static ConfigEntry<float> DistractDuration;
        public static ConfigEntry<float> DistractRange;
        public static ConfigEntry<float> DistractCooldown;
        public static ConfigEntry<float> DistractEnemyDistance;

        /// <summary>
        /// Each Bind takes a section, key, default and description. The section and key together
        /// identify the entry in the file. Renaming either one creates a fresh entry at its default
        /// and leaves the old stored value unused. No acceptable-value range is attached, so a
        /// hand-edited number reaches readers exactly as written.
        /// </summary>
        public static void Init(ConfigFile cfg)
        {
            CommandKey = cfg.Bind("1. Управление", "Кнопка", "R",
                "Клавиша приказа жабе. Наведись на ценный предмет и нажми — жаба понесёт его к точке сдачи. " +
                "Нажатие во время переноски — вернуть жабу (предмет она бросит). По умолчанию R: G в игре занята колесом эмоций.");
            SpawnForOtherPlayers = cfg.Bind("2. Жаба", "Жабы других игроков", true,
                "Показывать жаб всех игроков. В мультиплеере они видны только локально (без сетевой синхронизации).");
            ShowHud = cfg.Bind("2. Жаба", "Показывать подсказку", true,
                "Показывать состояние твоей жабы и подсказку по кнопке в углу экрана.");
            PlaySounds = cfg.Bind("2. Жаба", "Звуки жабы", true,
                "Кваканье, довольное и грустное кваканье.");
            FrogScale = cfg.Bind("2. Жаба", "Размер", 0.95f,
                "Масштаб модели жабы. 1.0 — примерно по пояс игроку.");
            RotateKey = cfg.Bind("1. Управление", "Кнопка поворота груза", "T",
                "Пока жаба несёт предмет, нажатие поворачивает его на 90°, чтобы проходить в двери и узкие места.");

            FollowDistance = cfg.Bind("3. Поведение", "Дистанция следования", 6f,
                "На каком расстоянии жаба держится от хозяина. Больше — не путается под ногами.");
            SideOffset = cfg.Bind("3. Поведение", "Смещение вбок", 2f,
                "Насколько жаба смещается в сторону от хозяина, чтобы не стоять прямо за спиной.");
            WanderRadius = cfg.Bind("3. Поведение", "Радиус прогулки", 8f,
                "Максимальный радиус, в котором жаба гуляет сама, не убегая от хозяина.");
            WanderSpeedMultiplier = cfg.Bind("3. Поведение", "Скорость прогулки", 0.65f,
                "Множитель скорости, когда жаба просто гуляет.");
            WanderIntervalMin = cfg.Bind("3. Поведение", "Прогулка: интервал мин", 6f,
                "Минимум секунд между самостоятельными прогулками.");
            WanderIntervalMax = cfg.Bind("3. Поведение", "Прогулка: интервал макс", 15f,
                "Максимум секунд между самостоятельными прогулками.");

            // Entries are bound in section order, not in the order the fields are declared, which
            // has no effect on how they are stored.
            FrogSpeed = cfg.Bind("4. Баланс", "Скорость жабы", 6f,
                "Скорость пустой жабы, м/с. Игрок бежит быстрее — жаба экономит время только на длинных дистанциях.");
            CarrySpeedMultiplier = cfg.Bind("4. Баланс", "Скорость с грузом", 0.78f,
                "Множитель скорости, когда жаба несёт предмет.");
            DropChance = cfg.Bind("4. Баланс", "Шанс уронить предмет", 0.10f,
                "Вероятность, что жаба уронит предмет по дороге. Предмет падает и может разбиться сам.");
            BreakChanceBase = cfg.Bind("4. Баланс", "Шанс разбить (база)", 0.06f,
                "Базовый шанс, что жаба разобьёт предмет по дороге.");
            BreakChanceValueScale = cfg.Bind("4. Баланс", "Шанс разбить (за цену)", 0.22f,
                "Дополнительный шанс разбить предмет за каждые 600$. Дорогие предметы жаба бьёт чаще.");
            BreakChanceMax = cfg.Bind("4. Баланс", "Шанс разбить (максимум)", 0.35f,
                "Потолок шанса разбить предмет.");
            BreakValueLossMin = cfg.Bind("4. Баланс", "Потеря при ударе (мин)", 0.30f,
                "Минимальная доля стоимости, которую жаба отбивает при ударе.");
            BreakValueLossMax = cfg.Bind("4. Баланс", "Потеря при ударе (макс)", 0.55f,
                "Максимальная доля стоимости, которую жаба отбивает при ударе. Если стоимость падает почти до нуля — предмет уничтожается.");
            DistractionChance = cfg.Bind("4. Баланс", "Шанс испугаться с грузом", 0.30f,
                "Шанс, что жаба бросит предмет и убежит, если рядом монстр (когда она что-то несёт).");
            HeavyItemSlowdown = cfg.Bind("4. Баланс", "Замедление от веса", 0.25f,
                "Насколько сильно тяжёлый предмет замедляет жабу (0 — не замедляет, 1 — очень сильно).");
            GiveUpSeconds = cfg.Bind("4. Баланс", "Терпение жабы", 6f,
                "Сколько секунд жаба пытается обойти препятствие, прежде чем бросить предмет.");

            CroakIntervalMin = cfg.Bind("5. Характер", "Кваканье: интервал мин", 12f,
                "Минимум секунд между случайными «ква» (когда жаба отдыхает рядом).");
            CroakIntervalMax = cfg.Bind("5. Характер", "Кваканье: интервал макс", 34f,
                "Максимум секунд между случайными «ква».");
            DistractChance = cfg.Bind("5. Характер", "Шанс отвлечь монстра", 0.45f,
                "Шанс, что жаба не прибежит к хозяину, а пойдёт отвлекать монстра (если она не несёт предмет).");
            DistractDuration = cfg.Bind("5. Характер", "Сколько отвлекает", 5f,
                "Секунд, в течение которых жаба прыгает у монстра и зовёт его на себя.");
            DistractRange = cfg.Bind("5. Характер", "Радиус поиска монстра", 14f,
                "С какого расстояния жаба замечает монстра и может пойти отвлекать.");
            DistractCooldown = cfg.Bind("5. Характер", "Перерыв между отвлечениями", 22f,
                "Секунд после отвлечения, прежде чем жаба снова решит дразнить монстра.");
            // The last entry bound. Every field declared above is assigned once Init returns.
            DistractEnemyDistance = cfg.Bind("5. Характер", "Дистанция дразнения", 4.5f,
                "На какое расстояние жаба подбегает к монстру, чтобы отвлечь его.");
        }
    }
}
