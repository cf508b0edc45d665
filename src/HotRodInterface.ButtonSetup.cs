/*
 * Wires pumpkin MovieClip buttons into HotRodInterface's mouse handling and shows delivery badges
 * on two icons. The setup methods attach enter, leave, up, down and click listeners only when none
 * of that event type is present yet, while DisableButton and GhostButton strip them again. The buy
 * and toggle handlers check the shared inputEnabled flag. MOUSE_DOWN records lastMouseDownTarget,
 * which ReleaseCommonControls compares so that a release only resets the button the press began
 * on. UpdateSwipeTest drags a test container with the mouse each frame, and GetDeliveryStatus
 * counts deliveries for UpdateBtnsDeliveryStatus.
 */
using System;
using UnityEngine;

using pumpkin.display;
using pumpkin.text;
using pumpkin.events;

using static Classes.ShowRoom;


using CodeTitans.JSon;

using DALTETEC.UI;

public partial class HotRodInterface : UIController
{
    /// <summary>
    /// Hovering a buy button shows its "dn" frame and rescales its shadow. For btRepair, mouse
    /// input moves from the popup's status clip to its hit area, so pointer events land on the hit
    /// area.
    /// </summary>
    private void OnBuyBtnsEnter(CEvent evt)
    {
        if (inputEnabled == false) { return; }

        MovieClip mc = evt.currentTarget as MovieClip;
        mc.gotoAndStop("dn");
        SetShadowScale(mc);

        if (mc.name.Equals("btRepair"))
        {
            btPopupRepair.getChildByName<MovieClip>("mcStatus").mouseEnabled = false;
            btPopupRepair.getChildByName<MovieClip>("mcHitArea").mouseEnabled = true;
        }
    }

    /// <summary>
    /// Runs the same steps as the enter handler, so pressing and hovering look identical.
    /// </summary>
    private void OnBuyBtnsDown(CEvent evt)
    {
        if (inputEnabled == false) { return; }

        MovieClip mc = evt.currentTarget as MovieClip;
        mc.gotoAndStop("dn");
        SetShadowScale(mc);

        if (mc.name.Equals("btRepair"))
        {
            btPopupRepair.getChildByName<MovieClip>("mcStatus").mouseEnabled = false;
            btPopupRepair.getChildByName<MovieClip>("mcHitArea").mouseEnabled = true;
        }
    }

    /// <summary>
    /// A toggle resting on "dn" keeps that frame, so leaving or releasing never turns it off. Any
    /// other frame is reset to "up".
    /// </summary>
    private void OnToggleBtnsLeave(CEvent evt)
    {
        if (inputEnabled == false) { return; }

        MovieClip mc = evt.currentTarget as MovieClip;
        if (mc.currentLabel.Equals("dn") == true)
        {
            return;
        }
        mc.gotoAndStop("up");
    }

    /// <summary>
    /// Same rule as the leave handler: a "dn" toggle is left alone, anything else shows "up".
    /// </summary>
    private void OnToggleBtnsEnter(CEvent evt)
    {
        if (inputEnabled == false) { return; }

        MovieClip mc = evt.currentTarget as MovieClip;
        if (mc.currentLabel.Equals("dn") == true)
        {
            return;
        }
        mc.gotoAndStop("up");
    }

    /// <summary>
    /// Pressing does not switch the toggle on here; the callback added on MOUSE_DOWN in
    /// SetupToggleButton handles that.
    /// </summary>
    private void OnToggleBtnsDown(CEvent evt)
    {
        if (inputEnabled == false) { return; }

        MovieClip mc = evt.currentTarget as MovieClip;
        if (mc.currentLabel.Equals("dn") == true)
        {
            return;
        }
        mc.gotoAndStop("up");
    }

    /// <summary>
    /// Hover-only setup with no click callback. With child mouse input off, the clip as a whole
    /// receives the events.
    /// </summary>
    public void SetupButton(MovieClip mc)
    {
        mc.mouseChildrenEnabled = false;
        mc.mouseEnabled = true;
        mc.gotoAndStop("up");

        // A listener is added only when none of that type exists, so repeated setup does not stack
        // handlers. A clip that already has some other listener of that type will not get this
        // one.
        if (mc.hasEventListener(MouseEvent.MOUSE_LEAVE) == false)
        {
            mc.addEventListener(MouseEvent.MOUSE_LEAVE, OnBtnsLeave);
        }

        if (mc.hasEventListener(MouseEvent.MOUSE_ENTER) == false)
        {
            mc.addEventListener(MouseEvent.MOUSE_ENTER, OnBtnsEnter);
        }
    }

    /// <summary>
    /// General button: CLICK fires the callback, and MOUSE_UP reuses the leave handler to restore
    /// the frame after release.
    /// </summary>
    public void SetupButton(MovieClip mc, EventDispatcher.EventCallback BtnUpCallback)
    {
        mc.gotoAndStop("up");

        if (mc.hasEventListener(MouseEvent.MOUSE_LEAVE) == false)
        {
            mc.addEventListener(MouseEvent.MOUSE_LEAVE, OnGeneralBtnsLeave);
        }
        if (mc.hasEventListener(MouseEvent.CLICK) == false)
        {
            mc.addEventListener(MouseEvent.CLICK, BtnUpCallback);
        }
        if (mc.hasEventListener(MouseEvent.MOUSE_ENTER) == false)
        {
            mc.addEventListener(MouseEvent.MOUSE_ENTER, OnGeneralBtnsEnter);
        }

        if (mc.hasEventListener(MouseEvent.MOUSE_UP) == false)
        {
            mc.addEventListener(MouseEvent.MOUSE_UP, OnGeneralBtnsLeave);
        }
        if (mc.hasEventListener(MouseEvent.MOUSE_DOWN) == false)
        {
            // Stores the pressed clip so ReleaseCommonControls can tell whether a release ends the
            // same press.
            mc.addEventListener(MouseEvent.MOUSE_DOWN, (n) => lastMouseDownTarget = n.currentTarget as DisplayObject);
        }

        mc.mouseEnabled = true;
        mc.mouseChildrenEnabled = false;
    }

    /// <summary>
    /// Same wiring as the general SetupButton, but uses the buy handlers, which respect
    /// inputEnabled and handle the repair popup.
    /// </summary>
    public void SetupBuyButton(MovieClip mc, EventDispatcher.EventCallback BtnUpCallback)
    {
        mc.gotoAndStop("up");

        if (mc.hasEventListener(MouseEvent.MOUSE_LEAVE) == false)
        {
            mc.addEventListener(MouseEvent.MOUSE_LEAVE, OnBuyBtnsLeave);
        }
        if (mc.hasEventListener(MouseEvent.CLICK) == false)
        {
            mc.addEventListener(MouseEvent.CLICK, BtnUpCallback);
        }
        if (mc.hasEventListener(MouseEvent.MOUSE_ENTER) == false)
        {
            mc.addEventListener(MouseEvent.MOUSE_ENTER, OnBuyBtnsEnter);
        }

        if (mc.hasEventListener(MouseEvent.MOUSE_UP) == false)
        {
            mc.addEventListener(MouseEvent.MOUSE_UP, OnBuyBtnsLeave);
        }
        if (mc.hasEventListener(MouseEvent.MOUSE_DOWN) == false)
        {
            mc.addEventListener(MouseEvent.MOUSE_DOWN, (n) => lastMouseDownTarget = n.currentTarget as DisplayObject);
        }

        mc.mouseEnabled = true;
        mc.mouseChildrenEnabled = false;
    }

    /// <summary>
    /// The toggle callback is bound to MOUSE_DOWN rather than CLICK, so it fires on press and no
    /// click listener is added.
    /// </summary>
    public void SetupToggleButton(MovieClip mc, EventDispatcher.EventCallback BtnUpCallback)
    {
        mc.gotoAndStop("up");

        if (mc.hasEventListener(MouseEvent.MOUSE_LEAVE) == false)
        {
            mc.addEventListener(MouseEvent.MOUSE_LEAVE, OnToggleBtnsLeave);
        }

        if (mc.hasEventListener(MouseEvent.MOUSE_ENTER) == false)
        {
            mc.addEventListener(MouseEvent.MOUSE_ENTER, OnToggleBtnsEnter);
        }

        if (mc.hasEventListener(MouseEvent.MOUSE_UP) == false)
        {
            mc.addEventListener(MouseEvent.MOUSE_UP, OnToggleBtnsLeave);
        }
        if (mc.hasEventListener(MouseEvent.MOUSE_DOWN) == false)
        {
            mc.addEventListener(MouseEvent.MOUSE_DOWN, BtnUpCallback);
        }

        mc.mouseEnabled = true;
        mc.mouseChildrenEnabled = false;
    }

    /// <summary>
    /// Removes every listener of the five types, including any not added by these setup methods. A
    /// later setup call therefore attaches a fresh set.
    /// </summary>
    public void DisableButton(MovieClip mc)
    {
        mc.mouseEnabled = false;
        mc.removeAllEventListeners(MouseEvent.MOUSE_LEAVE);
        mc.removeAllEventListeners(MouseEvent.CLICK);
        mc.removeAllEventListeners(MouseEvent.MOUSE_ENTER);
        mc.removeAllEventListeners(MouseEvent.MOUSE_DOWN);
        mc.removeAllEventListeners(MouseEvent.MOUSE_UP);

        mc.gotoAndStop("up");
    }

    /// <summary>
    /// Same as DisableButton, but parks the clip on the "gh" frame instead of "up".
    /// </summary>
    public void GhostButton(MovieClip mc)
    {
        mc.mouseEnabled = false;
        mc.removeAllEventListeners(MouseEvent.MOUSE_LEAVE);
        mc.removeAllEventListeners(MouseEvent.CLICK);
        mc.removeAllEventListeners(MouseEvent.MOUSE_ENTER);
        mc.removeAllEventListeners(MouseEvent.MOUSE_DOWN);
        mc.removeAllEventListeners(MouseEvent.MOUSE_UP);

        mc.gotoAndStop("gh");
    }

    #region Setup TestSwipe
    /// <summary>
    /// The click sound plays even when ReleaseCommonControls leaves the frame unchanged.
    /// </summary>
    public void OnPatternRelease(CEvent evt)
    {
        ReleaseCommonControls(evt.currentTarget as DisplayObject);
        GameSounds.Instance.PlayClickSound();
    }

    private void ReleaseCommonControls(DisplayObject evt)
    {
        // While a fade is pending (_fadeEndTime above zero), releases are ignored.
        if (_fadeEndTime > 0f) { return; }

        // A release over a different clip than the one pressed leaves that clip's frame as it is.
        if (lastMouseDownTarget != evt) { return; }

        (evt as MovieClip).gotoAndStop("up");
    }
    #endregion

    /// <summary>
    /// Polls the left mouse button every frame. The first pressed frame only records the position,
    /// and later frames move the container by the change since the previous frame. For example,
    /// going from (100,200) to (110,195) shifts it by +10 x and -5 y.
    /// </summary>
    void UpdateSwipeTest()
    {
        if (pressedSwipeTest == false)
        {
            if (Input.GetMouseButton(0))
            {
                pressedSwipeTest = true;
                pressedPosSwipeTest = Input.mousePosition;
                prevPressedPosSwipeTest = pressedPosSwipeTest;
            }
        }
        else
        {
            if (Input.GetMouseButton(0) == false)
            {
                pressedSwipeTest = false;
            }
            else
            {
                var mousePos = Input.mousePosition;
                var disPos = new Vector2(mousePos.x - prevPressedPosSwipeTest.x,
                                         mousePos.y - prevPressedPosSwipeTest.y);

                mcTestForSwipeContainer.x += disPos.x;
                mcTestForSwipeContainer.y += disPos.y;

                prevPressedPosSwipeTest = mousePos;
            }
        }
    }

    #region Functions on update delivery
    /// <summary>
    /// The outputs are zeroed first so callers get valid counts even when the core, showroom or
    /// delivery list is missing. The fetched list is also kept in the deliveries field.
    /// </summary>
    private void GetDeliveryStatus(out int deliveryCarReady, out int deliveryAddonReady, out int waitingDeliveryCar, out int waitingDeliveryAddon)
    {
        var core = GameCore.Instance;

        waitingDeliveryCar = 0;
        waitingDeliveryAddon = 0;
        deliveryAddonReady = 0;
        deliveryCarReady = 0;

        if (core == null ||
            core.showRoom == null ||
            core.showRoom.GetDeliveries() == null)
        {
            return;
        }

        deliveries = core.showRoom.GetDeliveries();

        if (deliveries.Count > 0)
        {
            for (int i = 0; i < deliveries.Count; ++i)
            {
                // Every delivery that is not VEHICLE counts as an add-on.
                if (deliveries[i].deliveryType == DeliveryInfo.DeliveryType.VEHICLE)
                {
                    if (deliveries[i].isReady == true)
                    {
                        ++deliveryCarReady;
                    }
                    else
                    {
                        ++waitingDeliveryCar;
                    }
                }
                else
                {
                    if (deliveries[i].isReady == true)
                    {
                        ++deliveryAddonReady;
                    }
                    else
                    {
                        ++waitingDeliveryAddon;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Both icons are hidden first, and each is shown again only if its category has ready or
    /// waiting items. A ready count takes priority over waiting.
    /// </summary>
    private bool UpdateBtnsDeliveryStatus(MovieClip mcShowroomIco, MovieClip mcGarageIco)
    {
        mcShowroomIco.visible = false;
        mcGarageIco.visible = false;

        int deliveryCarReady;
        int deliveryAddonReady;
        int waitingDeliveryCar;
        int waitingDeliveryAddon;

        GetDeliveryStatus(out deliveryCarReady, out deliveryAddonReady, out waitingDeliveryCar, out waitingDeliveryAddon);

        if (deliveryCarReady > 0)
        {
            mcShowroomIco.visible = true;
            // The frame number is the ready count plus one, capped at 21. One ready car shows
            // frame 2, and 20 or more show frame 21.
            mcShowroomIco.gotoAndStop(Mathf.Min(deliveryCarReady + 1, 21));
        }
        else if (waitingDeliveryCar > 0)
        {
            mcShowroomIco.visible = true;
            mcShowroomIco.gotoAndStop("clock");
        }

        if (deliveryAddonReady > 0)
        {
            mcGarageIco.visible = true;
            mcGarageIco.gotoAndStop(Mathf.Min(deliveryAddonReady + 1, 21));
        }
        else if (waitingDeliveryAddon > 0)
        {
            mcGarageIco.visible = true;
            mcGarageIco.gotoAndStop("clock");
        }

        // Returns true only when something is ready; deliveries that are only waiting return
        // false.
        return deliveryCarReady + deliveryAddonReady > 0;
    }
    #endregion
}
