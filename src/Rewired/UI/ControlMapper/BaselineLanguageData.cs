/*
 * Supplies Rewired's control mapper UI with strings looked up in the game's Localization table.
 * Names are first turned into lookup keys. Actions become "button." plus the lowercased action
 * name with spaces replaced by underscores. Map categories, action categories and layouts use the
 * lowercased name from the base class. Controller elements use the element identifier name as it
 * stands. Names of axis ranges get " +" or " -" appended after localization, so the suffix itself
 * is never translated.
 */
namespace Rewired.UI.ControlMapper {
    using System;
    using Rewired;

    /// <summary>
    /// The Baseline language data that uses the game's Localization manager
    /// </summary>
    public class BaselineLanguageData : LanguageData {

        public BaselineLanguageData() {
        }

        public override string GetPlayerName(int playerId) {
            // Player ids are zero-based, so id 0 fills the "player_x" format with 1.
            return string.Format(Localization.Get("player_x"), playerId + 1);
        }

        protected string GetActionKey(InputAction action) {
            // An action named "Fire Missile" becomes the key "button.fire_missile".
            string key = action.name.Replace(" ", "_").ToLower();
            return "button." + key;
        }

        protected string AddRangeSuffix(string name, AxisRange range) {
            // Full and any unrecognized range leave the name unchanged.
            switch (range) {
                case AxisRange.Full:
                default:
                    return name;
                case AxisRange.Positive:
                    return name + " +";
                case AxisRange.Negative:
                    return name + " -";
            }
        }

        public override string GetElementIdentifierName(Controller controller, int elementIdentifierId, AxisRange axisRange) {
            // Throws for a null controller or an id the controller does not know.
            if(controller == null) throw new ArgumentNullException("controller");
            ControllerElementIdentifier ei = controller.GetElementIdentifierById(elementIdentifierId);
            if(ei == null) throw new System.ArgumentException("Invalid element identifier id: " + elementIdentifierId);
            Controller.Element element = controller.GetElementById(elementIdentifierId);
            // The element is fetched by the same id as its identifier; only axes get the range
            // suffix.
            switch (element.type) {
                case ControllerElementType.Axis: // Axis name with range "Left X +" or "Left X -"
                    return AddRangeSuffix(Localization.Get(ei.name), axisRange);
                case ControllerElementType.Button: // the ei.name is already the button name
                default:
                    return Localization.Get(ei.name);
            }
        }

        public override string GetActionName(int actionId) {
            InputAction action = ReInput.mapping.GetAction(actionId);
            if(action == null) throw new System.ArgumentException("Invalid action id: " + actionId);
            return Localization.Get(GetActionKey(action));
        }

        public override string GetActionName(int actionId, AxisRange axisRange) {
            // Localizes first, then appends the suffix, so it throws on an unknown action id just
            // like GetActionName.
            string name = GetActionName(actionId);
            return AddRangeSuffix(name, axisRange);
        }

        public override string GetMapCategoryName(int id) {
            // The base class's name, lowercased, serves as the lookup key.
            return Localization.Get(base.GetMapCategoryName(id).ToLower());
        }

        public override string GetActionCategoryName(int id) {
            return Localization.Get(base.GetActionCategoryName(id).ToLower());
        }

        public override string GetLayoutName(ControllerType controllerType, int id) {
            return Localization.Get(base.GetLayoutName(controllerType, id).ToLower());
        }
    }
}
