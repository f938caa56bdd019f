/*
 * Builds a small floating menu with three percentage edit boxes. They read and write the
 * run-speed, work-time and production-time balance coefficients that GameplayCoefficientsManager
 * holds statically. Toggle builds one shared instance the first time it is called, then alternates
 * between showing it under the mouse and hiding it. Each edit stores its coefficient at once as
 * the percent divided by 100. Two buttons reset the coefficients or save them, and both end by
 * calling checkBalanceCoefficients.
 */
using UnityEngine;
using App;
using ni.game;
using ni.game.based;
using ni.game.logic;
using ni.ui;
using ni.ui.controls;
using ni.utils.math;

#pragma warning disable 0109
namespace AnimatorPartsEditor
{
    public class BalanceSettingsMenu : ContextMenuControl
    {
        /// <summary>
        /// Single shared menu, created on the first Toggle and kept from then on; hiding only
        /// deactivates it, so the edit-box fields survive between openings.
        /// </summary>
        private static BalanceSettingsMenu myInstance;

        public static void Toggle()
        {
            if (myInstance == null)
            {
                // On the first call the menu is built, parked and laid out while inactive, so the
                // check below sees it hidden and opens it straight away.
                myInstance = BaseObject.createObject<BalanceSettingsMenu>();
                WindowManager.park(myInstance);
                myInstance.layout();
                myInstance.setActive(false);
            }

            if (myInstance.isActiveDeeply() == false)
            {
                myInstance.setActive(true);
                // Each opening registers the window again as a non-modal top system window and
                // places it at the cursor.
                GameContext.windowManager.addWindow(myInstance, WindowType.SystemTopNoModal);
                myInstance.setPositionUnderMouse();
            }
            else
            {
                myInstance.setActive(false);
            }
        }

        private EditBoxControl mySpinRunSpeedControl;
        private EditBoxControl mySpinWorkSpeedControl;
        private EditBoxControl mySpinProductionSpeedControl;

        public const float ITEM_WIDTH = 3f;

        /// <summary>
        /// Rows are added in display order: two text rows, then the run, work and production edit
        /// boxes, each preceded by its own label, and last the reset and save buttons.
        /// </summary>
        public override void onObjectCreated()
        {
            base.onObjectCreated();
            addTextItem(strTitleFont, "Балансировка", ITEM_WIDTH, 0.28f, out _);
            addTextItem(strNormalFont, "Перезапустите уровень после изменения", ITEM_WIDTH, 0.28f, out _);
            createRunSpeedEditBox();
            createWorkSpeedEditBox();
            createProductionSpeedEditBox();

            addButtonItem("Сбросить", ITEM_WIDTH, 0.28f, onResetButtonPressed);
            addButtonItem("Сохранить", ITEM_WIDTH, 0.28f,
                            _ =>
            {
                // Saving runs before the check, the same order the reset handler uses, where
                // checkBalanceCoefficients also comes last.
                GameplayCoefficientsManager.saveBalanceCoefficients();
                GameplayCoefficientsManager.checkBalanceCoefficients();
            });
        }

        void createProductionSpeedEditBox()
        {
            addTextItem(strNormalFont, "Время производства, множитель, %", ITEM_WIDTH, 0.28f, out _);
            mySpinProductionSpeedControl =
                EditBoxControlClass.build("mySpinProductionSpeedControl", 2.2f, 0.28f, false, true);
            mySpinProductionSpeedControl.IsCycled = false;
            mySpinProductionSpeedControl.setStep(1f);
            addContainerItem(mySpinProductionSpeedControl);
            mySpinProductionSpeedControl.setOnValueUpdateDelegate(OnProductionSpeedValueChanged);
            // The box works in percent: a stored coefficient of 1.25 shows as 125, and stepping by
            // 1 changes the coefficient by 0.01.
            mySpinProductionSpeedControl.setValue(GameplayCoefficientsManager.myProductionTimeBalanceCoefficient * 100, true);
        }

        void createWorkSpeedEditBox()
        {
            addTextItem(strNormalFont, "Скорость работы, %", ITEM_WIDTH, 0.28f, out _);
            mySpinWorkSpeedControl = EditBoxControlClass.build("mySpinWorkSpeedControl", 2.2f, 0.28f, false, true);
            mySpinWorkSpeedControl.IsCycled = false;
            mySpinWorkSpeedControl.setStep(1f);
            addContainerItem(mySpinWorkSpeedControl);
            mySpinWorkSpeedControl.setOnValueUpdateDelegate(OnWorkingSpeedValueChanged);
            mySpinWorkSpeedControl.setValue(GameplayCoefficientsManager.myCharacterWorkTimeBalanceCoefficient * 100, true);
        }

        void createRunSpeedEditBox()
        {
            addTextItem(strNormalFont, "Скорость бега, %", ITEM_WIDTH, 0.28f, out _);
            mySpinRunSpeedControl = EditBoxControlClass.build("mySpinScaleXControl", 2.2f, 0.28f, false, true);
            mySpinRunSpeedControl.IsCycled = false;
            mySpinRunSpeedControl.setStep(1f);
            addContainerItem(mySpinRunSpeedControl);
            mySpinRunSpeedControl.setOnValueUpdateDelegate(OnRunSpeedValueChanged);
            mySpinRunSpeedControl.setValue(GameplayCoefficientsManager.myCharacterRunSpeedBalanceCoefficient * 100, true);
        }

        /// <summary>
        /// All three edit handlers follow the same pattern: round the typed percent to zero digits,
        /// store it divided by 100 (entering 90 stores 0.9), and return whole-number text for the
        /// box to display.
        /// </summary>
        string OnProductionSpeedValueChanged(float f)
        {
            f = NIMathUtils.roundXdigits(f, 0);
            GameplayCoefficientsManager.myProductionTimeBalanceCoefficient = f / 100;
            return f.ToString("f0");
        }

        string OnWorkingSpeedValueChanged(float f)
        {
            f = NIMathUtils.roundXdigits(f, 0);
            GameplayCoefficientsManager.myCharacterWorkTimeBalanceCoefficient = f / 100;
            return f.ToString("f0");
        }

        string OnRunSpeedValueChanged(float f)
        {
            f = NIMathUtils.roundXdigits(f, 0);
            GameplayCoefficientsManager.myCharacterRunSpeedBalanceCoefficient = f / 100;
            return f.ToString("f0");
        }

        /// <summary>
        /// Resets the manager's coefficients first, then sets all three boxes to 0 with the flag
        /// false, and finally runs the check.
        /// </summary>
        void onResetButtonPressed(ButtonBaseControl obj)
        {
            GameplayCoefficientsManager.resetBalanceCoefficients();
            mySpinRunSpeedControl.setValue(0, false);
            mySpinWorkSpeedControl.setValue(0, false);
            mySpinProductionSpeedControl.setValue(0, false);
            GameplayCoefficientsManager.checkBalanceCoefficients();
        }
    }
} // namespace AnimatorPartsEditor
#pragma warning restore 0109
