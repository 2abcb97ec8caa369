/*
 * Adds the admin console command "namekeeper_map", which turns Namekeeper shop markers on the
 * player's map on or off. Both Run overloads go through RunCommand, which accepts exactly one
 * argument, "on" or "off". RunCommand sets the marker state in ShopWorldLocations first. It then
 * reads ShopWorldLocations' pending-request and readiness flags to choose one of several replies.
 * Replies go to the calling terminal or the global console.
 */
using System;
using System.Collections.Generic;
using Jotunn.Entities;

namespace SelnoVan.ValheimNamekeeper
{
    internal sealed class RevealNamekeeperShopsCommand : ConsoleCommand
    {
        public override string Name
        {
            get { return "namekeeper_map"; }
        }

        public override string Help
        {
            get
            {
                return L.T(
                    "namekeeper_map <on|off> — admin: request or remove Namekeeper shop markers on your map",
                    "namekeeper_map <on|off> — администратор: показать или скрыть метки лавок на своей карте");
            }
        }

        /// <summary>
        /// The two values the console offers as options for this command.
        /// </summary>
        public override List<string> CommandOptionList()
        {
            return new List<string> { "on", "off" };
        }

        public override void Run(string[] args)
        {
            // Without a terminal, Reply falls back to the global console.
            RunCommand(args, null);
        }

        public override void Run(string[] args, Terminal context)
        {
            RunCommand(args, context);
        }

        private static void RunCommand(string[] args, Terminal context)
        {
            // With no argument, the command prints usage and the current marker state.
            if (args == null || args.Length != 1)
            {
                // Two or more arguments also land here, since only exactly one is accepted.
                Reply(context, L.T(
                    "Usage: namekeeper_map <on|off>. Current state: " +
                        (ShopWorldLocations.MapMarkersVisible ? "on" : "off"),
                    "Использование: namekeeper_map <on|off>. Сейчас: " +
                        (ShopWorldLocations.MapMarkersVisible ? "включено" : "выключено")));
                return;
            }
            bool visible;
            // Comparison ignores case, so "ON" and "Off" work too.
            if (string.Equals(args[0], "on", StringComparison.OrdinalIgnoreCase))
            {
                visible = true;
            }
            else if (string.Equals(args[0], "off", StringComparison.OrdinalIgnoreCase))
            {
                visible = false;
            }
            else
            {
                Reply(context, L.T(
                    "Usage: namekeeper_map <on|off>.",
                    "Использование: namekeeper_map <on|off>."));
                return;
            }

            // Visibility is set before the state checks, so the "on" request stays recorded even
            // when the reply reports it is pending or not ready.
            int found = ShopWorldLocations.SetMapMarkersVisible(visible);
            if (!visible)
            {
                // Turning markers off always gets this reply, whatever found is.
                Reply(context, L.T(
                    "Temporary Namekeeper shop markers were removed from your map.",
                    "Временные метки лавок имён удалены с твоей карты."));
                return;
            }
            // While a server request is pending the count is not known yet, so found is not
            // reported.
            if (ShopWorldLocations.MapRequestPending)
            {
                Reply(context, L.T(
                    "Requesting shop locations from the server. Markers will appear after its reply.",
                    "Запрашиваю координаты лавок у сервера. Метки появятся после ответа."));
                return;
            }
            // Checked only after the pending case, so a request already sent reports as pending,
            // not as not ready.
            if (!ShopWorldLocations.MapRevealRpcReady)
            {
                Reply(context, L.T(
                    "The map request is not ready yet. Wait until you are fully in the world, then try again.",
                    "Запрос карты пока не готов. Дождись полной загрузки мира и повтори команду."));
                return;
            }
            if (found == 0)
            {
                Reply(context, L.T(
                    "No generated Namekeeper shop locations were found in this world.",
                    "В этом мире пока не найдены сгенерированные лавки имён."));
                return;
            }
            // The total of 3 is fixed in the message text; found alone varies.
            Reply(context, L.T(
                "Showing " + found + " of 3 Namekeeper shop markers on your map.",
                "На твоей карте показано меток лавок: " + found + " из 3."));
        }

        /// <summary>
        /// Output goes to the invoking terminal when one is given, otherwise to the global console.
        /// It is dropped if neither exists.
        /// </summary>
        private static void Reply(Terminal context, string message)
        {
            if (context != null)
            {
                context.AddString(message);
            }
            else if (Console.instance != null)
            {
                Console.instance.Print(message);
            }
        }
    }
}
