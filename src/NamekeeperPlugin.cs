/*
 * Sets up the mod under BepInEx. Awake binds the server-synchronized price, recipe, text and shop
 * settings plus the local UI and dialogue settings, and runs one-time config migrations. It also
 * builds the UI only on clients, applies Harmony patches, and adds English and Russian text,
 * including generated snap-point labels. Shop prefabs are registered once vanilla prefabs are
 * available. When the server pushes its config, the operating mode is reapplied and the recipe
 * refresh is retried from Update until it succeeds. OnDestroy unhooks the events, disposes the UI
 * and removes the patches.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Extensions;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using System;
using UnityEngine;

namespace SelnoVan.ValheimNamekeeper;

[BepInPlugin(Guid, Name, Version)]
[BepInDependency(Jotunn.Main.ModGuid, "2.30.2")]
[NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Patch)]
public sealed class NamekeeperPlugin : BaseUnityPlugin
{
    public const string Guid = "com.selnovan.valheimnamekeeper";
    public const string Name = "SelnoVan Valheim Namekeeper";
    public const string Version = "0.4.8";

    internal static NamekeeperPlugin Instance;
    internal static ManualLogSource Log;
    /// <summary>
    /// Static so that other classes can read settings without a plugin reference.
    /// </summary>
    internal static ConfigEntry<int> NameFee, DescriptionFee, SpawnDelay;
    internal static ConfigEntry<int> WoodCost, FineWoodCost, CoreWoodCost, StoneCost, ShopCoinCost, NameLimit, DescriptionLimit;
    internal static ConfigEntry<bool> NeedRoof, VisualEffects, DialogueEnabled, VoiceEnabled;
    internal static ConfigEntry<string> OperatingMode;
    internal static ConfigEntry<string> Language;
    internal static ConfigEntry<float> VoiceVolume;
    internal NamekeeperGui Ui;
    private Harmony _harmony;
    private bool _headless;
    /// <summary>
    /// Set by a config sync and cleared only when RefreshSynchronizedRecipes reports success.
    /// </summary>
    private bool _refreshRecipesPending;
    private float _nextRecipeRefresh;

    private void Awake()
    {
        Instance = this; Log = Logger;
        // Bound through Jotunn as synced, so a server's values replace local ones on connect. The
        // ranges reject out-of-range values.
        NameFee = BindSynced("Services", "NamePrice", 25, "Coins for name change/reset.", new AcceptableValueRange<int>(0, 100000));
        DescriptionFee = BindSynced("Services", "DescriptionPrice", 25, "Coins for description change/reset.", new AcceptableValueRange<int>(0, 100000));
        SpawnDelay = BindSynced("Shop", "MerchantSpawnDelaySeconds", 60, "Delay after building the shop.", new AcceptableValueRange<int>(0, 86400));
        WoodCost = BindSynced("Building", "Wood", 20, "Shop recipe; restart required after changing.", new AcceptableValueRange<int>(0, 10000));
        FineWoodCost = BindSynced("Building", "FineWood", 10, "Fine wood from birch or oak; unlocks the shop during Black Forest progression.", new AcceptableValueRange<int>(0, 10000));
        CoreWoodCost = BindSynced("Building", "RoundLog", 10, "Core wood from pine; unlocks the shop during Black Forest progression.", new AcceptableValueRange<int>(0, 10000));
        StoneCost = BindSynced("Building", "Stone", 10, "Shop recipe; restart required after changing.", new AcceptableValueRange<int>(0, 10000));
        ShopCoinCost = BindSynced("Building", "Coins", 100, "Shop recipe; restart required after changing.", new AcceptableValueRange<int>(0, 10000));
        // Runs once per config file. Only a fee of exactly 50 is lowered to 25, any other value is
        // kept, and the marker stops the step from running again.
        var priceMigration = Config.Bind("Internal", "ServicePricesMigratedTo033", false, "Internal migration marker for the 0.3.3 service price defaults.");
        if (!priceMigration.Value)
        {
            if (NameFee.Value == 50) NameFee.Value = 25;
            if (DescriptionFee.Value == 50) DescriptionFee.Value = 25;
            priceMigration.Value = true;
        }
        NameLimit = BindSynced("Text", "MaxNameLength", 40, "Maximum name length.", new AcceptableValueRange<int>(1, 256));
        DescriptionLimit = BindSynced("Text", "MaxDescriptionLength", 250, "Maximum description length.", new AcceptableValueRange<int>(1, 2000));
        NeedRoof = BindSynced("Shop", "RequireRoof", true, "Disable service without a roof above merchant.");
        // Only the two mode names in the list are accepted.
        OperatingMode = BindSynced("Shop", "OperatingMode", ShopWorldLocations.WorldMode, "WorldLocations (default): three hidden Meadows shops in newly generated worlds. HammerBuildable: use the current hammer-built shop. Restart required.",
            new AcceptableValueList<string>(ShopWorldLocations.WorldMode, ShopWorldLocations.BuildableMode));
        // The entries from here on are bound locally, not synced, so each player sets them
        // independently.
        VisualEffects = Config.Bind("Visual","SuccessEffects",true,"Show gold particles after successful edit.");
        Language = Config.Bind("UI","Language","Auto",new ConfigDescription("Auto follows each client's game language (Russian or English). English and Russian can be selected as local overrides.",new AcceptableValueList<string>("Auto","English","Russian")));
        var languageMigration = Config.Bind("Internal", "GameLanguageDefault_044", false, "Internal migration marker for per-client game-language selection.");
        // Resets Language to Auto once per config file, overwriting any earlier override, then
        // marks the step as done.
        if (!languageMigration.Value) { Language.Value = "Auto"; languageMigration.Value = true; }
        DialogueEnabled = Config.Bind("Dialogue","Enabled",true,"Show local merchant lines above the NPC. Russian only when the game language is Russian; otherwise English.");
        VoiceEnabled = Config.Bind("Dialogue","VoiceEnabled",true,"Play Hildir voice clips with merchant lines.");
        VoiceVolume = Config.Bind("Dialogue","VoiceVolume",.7f,new ConfigDescription("Local merchant voice source volume (0..1); native audio mixer retained when available.",new AcceptableValueRange<float>(0,1)));

        _headless = GUIManager.IsHeadless();
        // Headless servers get neither the GUI nor the console command. Update and LateUpdate
        // tolerate Ui being null.
        if (!_headless) Ui = new NamekeeperGui();
        if (!_headless && CommandManager.Instance != null)
            CommandManager.Instance.AddConsoleCommand(new RevealNamekeeperShopsCommand());
        SynchronizationManager.OnConfigurationSynchronized += OnConfigurationSynchronized;
        _harmony = new Harmony(Guid);
        // Patches every Harmony-annotated class in this assembly under this mod's id, which
        // OnDestroy uses to remove only these patches.
        _harmony.PatchAll(typeof(NamekeeperPlugin).Assembly);
        var localization = LocalizationManager.Instance.GetLocalization();
        localization.AddTranslation("English",new(){{"sn_namekeeper_roof","Namekeeper's Roof"},{"sn_namekeeper_roof_desc","Replacement roof for the Namekeeper workshop. The original roof is included with the shop."},{"sn_namekeeper_shop","Namekeeper's Shop"},{"sn_namekeeper_shop_desc","A merchant personalizes the names and stories of your gear."}});
        localization.AddTranslation("Russian",new(){{"sn_namekeeper_roof","Крыша лавки имён"},{"sn_namekeeper_roof_desc","Сменная крыша мастерской. При постройке лавки первая крыша уже включена в её стоимость."},{"sn_namekeeper_shop","Лавка имён"},{"sn_namekeeper_shop_desc","Торговка меняет имена и описания ваших вещей за монеты."}});
        var snapNames=new System.Collections.Generic.Dictionary<string,string>();
        var snapNamesRu=new System.Collections.Generic.Dictionary<string,string>();
        // Labels are built from the signs of each anchor. For example, X<0, Y=0, Z>0 gives "Floor:
        // left, back". Positive Y means a roof mount and negative Y means feet.
        foreach(var anchor in WorkshopLayout.BodyAnchors())
        {
            string key="sn_snap_"+anchor.Key;
            string x=anchor.X<0?"left":anchor.X>0?"right":"center", z=anchor.Z<0?"front":anchor.Z>0?"back":"middle";
            string xr=anchor.X<0?"слева":anchor.X>0?"справа":"по центру", zr=anchor.Z<0?"спереди":anchor.Z>0?"сзади":"в середине";
            snapNames[key]=(anchor.Y>0?"Roof mount: ":anchor.Y<0?"Feet: ":"Floor: ")+x+", "+z;
            snapNamesRu[key]=(anchor.Y>0?"Крепление крыши: ":anchor.Y<0?"Низ опор: ":"Пол: ")+xr+", "+zr;
        }
        // Set after the loop, so this label replaces any anchor label generated under the same
        // key.
        snapNames["sn_snap_center"]="Center"; snapNamesRu["sn_snap_center"]="Центр";
        foreach(var anchor in WorkshopLayout.RoofAnchors())
        {
            string key="sn_snap_"+anchor.Key;
            // Roof anchors only fill keys the body loop did not produce. Here a zero X or Z is
            // labeled right or back.
            if(!snapNames.ContainsKey(key)){snapNames[key]="Roof corner "+(anchor.X<0?"left":"right")+", "+(anchor.Z<0?"front":"back");snapNamesRu[key]="Угол крыши "+(anchor.X<0?"слева":"справа")+", "+(anchor.Z<0?"спереди":"сзади");}
        }
        localization.AddTranslation("English",snapNames);
        localization.AddTranslation("Russian",snapNamesRu);
        // Registration waits until vanilla prefabs exist, because the shop recipe draws on vanilla
        // materials.
        PrefabManager.OnVanillaPrefabsAvailable += ShopRegistry.Register;
        Logger.LogInfo(Name + " " + Version + " initialized (headless=" + _headless + ")");
    }

    private ConfigEntry<T> BindSynced<T>(string section, string key, T defaultValue, string description, AcceptableValueBase acceptableValues = null)
    {
        return Config.BindConfig(section, key, defaultValue, description, synced: true, acceptableValues: acceptableValues);
    }

    private void OnConfigurationSynchronized(object sender, ConfigurationSynchronizationEventArgs args)
    {
        // Zeroing the timer makes the next Update try the recipe refresh at once.
        _refreshRecipesPending = true;
        _nextRecipeRefresh = 0f;
        ShopRegistry.ApplyOperatingMode();
        ShopWorldLocations.ApplyOperatingMode();
    }

    private void Update()
    {
        // Runs only once ObjectDB and ZNetScene exist. A false result keeps the flag set for
        // another try 2 s later, and an exception pushes the next try to 5 s.
        if (_refreshRecipesPending && Time.time >= _nextRecipeRefresh && ObjectDB.instance != null && ZNetScene.instance != null)
        {
            _nextRecipeRefresh = Time.time + 2f;
            try { _refreshRecipesPending = !ShopRegistry.RefreshSynchronizedRecipes(); }
            catch (Exception ex) { _nextRecipeRefresh = Time.time + 5f; Logger.LogError("Could not apply server-synchronized shop recipes: " + ex); }
        }
        if (Ui!=null) Ui.Tick();
        // Called every frame, whether or not the UI exists.
        ShopWorldLocations.TickMapPins(false);
    }
    private void LateUpdate() => Ui?.LateTick();
    private void OnDestroy()
    {
        PrefabManager.OnVanillaPrefabsAvailable -= ShopRegistry.Register;
        SynchronizationManager.OnConfigurationSynchronized -= OnConfigurationSynchronized;
        ShopWorldLocations.Dispose();
        Ui?.Dispose(); _harmony?.UnpatchAll(Guid);
        // Cleared only if Instance still refers to this object, so a different instance already
        // assigned is kept.
        if (ReferenceEquals(Instance,this)) Instance = null;
    }
}
