/*
 * Keeps one shop's state in its networked ZDO, decides when its merchant arrives, spawns the
 * merchant visual, and reports whether the shop can serve. `Update` runs at most once per second.
 * The ZDO owner sets the arrived flag at once for world locations; for other shops it waits until
 * a stored spawn time, set to the first check plus `SpawnDelay`. Every non-dedicated peer then
 * creates its own local merchant. Roof checks are cached for two seconds, and `OnDestroy` closes
 * this shop's UI and removes the merchant.
 */
using System;
using UnityEngine;

namespace SelnoVan.ValheimNamekeeper
{
    internal sealed class ShopState : MonoBehaviour
    {
        /// <summary>
        /// ZDO keys. The spawn time is stored so that every peer, and any later owner, uses the
        /// same arrival moment.
        /// </summary>
        private const string SpawnAtKey = "sn_namekeeper_spawn_s";
        private const string ArrivedKey = "sn_namekeeper_arrived";

        /// <summary>
        /// Given in the shop's local space; `MerchantPosition` converts it to world space.
        /// </summary>
        internal static readonly Vector3 MerchantLocalOffset = new Vector3(0.12f, 0f, -0.5f);

        [SerializeField] private bool _isWorldLocation;
        internal bool IsWorldLocation
        {
            get => _isWorldLocation;
            set => _isWorldLocation = value;
        }

        private ZNetView _view;
        private GameObject _merchant;
        private float _nextCheck;
        private float _nextRoofCheck;
        private bool _covered;
        internal Vector3 CounterPoint => transform.TransformPoint(new Vector3(0f, 1.25f, -1.5f));
        internal Vector3 MerchantPosition => transform.TransformPoint(MerchantLocalOffset);
        /// <summary>
        /// Read from the ZDO, so every peer sees the flag written by the owner.
        /// </summary>
        internal bool Arrived => _view != null && _view.IsValid() && _view.GetZDO().GetInt(ArrivedKey, 0) != 0;

        internal void Speak(DialogueCue cue)
        {
            if (_merchant != null)
            {
                // Does nothing until the merchant visual exists.
                _merchant.GetComponent<MerchantDialogue>()?.Request(cue);
            }
        }

        private void Awake()
        {
            _view = GetComponent<ZNetView>();
        }

        private void Update()
        {
            if (Time.time < _nextCheck)
            {
                return;
            }

            // Throttles the rest of `Update` to once per second.
            _nextCheck = Time.time + 1f;

            if (_view == null || !_view.IsValid() || ZNet.instance == null)
            {
                return;
            }

            ZDO z = _view.GetZDO();
            if (z == null)
            {
                return;
            }

            // Only the owner writes the flag, and only while it is still 0.
            if (_view.IsOwner() && z.GetInt(ArrivedKey, 0) == 0)
            {
                if (IsWorldLocation)
                {
                    z.Set(ArrivedKey, 1);
                    NamekeeperPlugin.Log.LogInfo("Merchant arrived at world location " + transform.position);
                }
                else
                {
                    long now = (long)ZNet.instance.GetTimeSeconds();
                    long at = z.GetLong(SpawnAtKey, 0L);
                    // Zero means no spawn time has been set. Example: now 1000 and `SpawnDelay`
                    // 300 give 1300, and the flag is set on the first check at or after 1300.
                    if (at <= 0L)
                    {
                        at = now + NamekeeperPlugin.SpawnDelay.Value;
                        z.Set(SpawnAtKey, at);
                    }

                    if (now >= at)
                    {
                        z.Set(ArrivedKey, 1);
                        NamekeeperPlugin.Log.LogInfo("Merchant arrived at " + transform.position);
                    }
                }
            }

            // Dedicated servers skip the visual, and the null check creates it only once per peer.
            if (Arrived && _merchant == null && !ZNet.instance.IsDedicated())
            {
                _merchant = MerchantVisual.Create(this);
            }
        }

        internal bool CanServe(out string reason)
        {
            reason = null;
            if (!Arrived)
            {
                reason = L.T("The merchant has not arrived yet.", "Торговка ещё не прибыла.");
                return false;
            }

            // The roof is only checked when the `NeedRoof` setting is on.
            if (NamekeeperPlugin.NeedRoof.Value && !IsRoofed())
            {
                reason = L.T("The shop needs a roof.", "Лавке нужна крыша.");
                return false;
            }

            return true;
        }

        internal bool IsRoofed()
        {
            // With `NeedRoof` off, every caller is told the shop is roofed.
            if (!NamekeeperPlugin.NeedRoof.Value)
            {
                return true;
            }

            // Within two seconds of the last probe, the cached answer is returned.
            if (Time.time < _nextRoofCheck)
            {
                return _covered;
            }

            _nextRoofCheck = Time.time + 2f;
            // Probes a point 2.15 up and 0.45 back in the shop's local space.
            _covered = Cover.IsUnderRoof(transform.TransformPoint(new Vector3(0f, 2.15f, -0.45f)));
            return _covered;
        }

        private void OnDestroy()
        {
            // Closes the shop UI if it is showing this shop.
            if (NamekeeperPlugin.Instance != null && NamekeeperPlugin.Instance.Ui != null)
            {
                NamekeeperPlugin.Instance.Ui.CloseIfShop(this);
            }

            if (_merchant != null)
            {
                UnityEngine.Object.Destroy(_merchant);
            }
        }
    }
}
