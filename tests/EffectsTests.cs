/*
 * Tests visual effect components and the AI stats log by building GameObjects, setting component
 * fields, and advancing the engine loop by hand with fixed steps, so each expected value follows
 * from elapsed time. Each test starts with EngineLoop.Reset, which clears the objects left by
 * earlier tests. Results are read from transforms, label colors, enabled flags, and whether a
 * component or object has been destroyed. The AIStats test points the persistent data path at a
 * throwaway folder and restores the old value afterward.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class EffectsTests
{
    [Fact]
    public void AIStatsAppendsOneCsvRowPerHand()
    {
        EngineLoop.Reset();
        // A unique root, so the CSV written beside the data folder can be removed together with
        // it.
        string root = Path.Combine(Path.GetTempPath(), "aistats-" + Guid.NewGuid());
        string old = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(root, "data"));
        try
        {
            Player p = new Player("CPU 1", Player.PlayerType.LocalCPU);
            // First hand: busted while dealer, bet 50, money 250, giving the row 1;0;1;50;250; the
            // second, won and not dealer, gives 0;1;0;20;270. Each row starts with CRLF.
            p.lastOutcome = Player.HandOutcome.Busted;
            p.isDealer = true;
            p.currentBet = 50;
            p.money = 250;
            AIStats.PrintStats(p);
            p.lastOutcome = Player.HandOutcome.Won;
            p.isDealer = false;
            p.currentBet = 20;
            p.money = 270;
            AIStats.PrintStats(p);
            // The code joins with "\": on Linux that is part of the file name, beside the data folder.
            Assert.Equal("\r\n1;0;1;50;250;\r\n0;1;0;20;270;", File.ReadAllText(Path.Combine(root, "data\\CPU 1.csv")));
        }
        finally
        {
            // Puts back the earlier value, which may have been null, meaning unset.
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", old);
            Directory.Delete(root, true);
        }
    }

    [Fact]
    public void BouncyScaleGrowsFromInitialToFinalScaleWithABounce()
    {
        EngineLoop.Reset();
        GameObject obj = new GameObject("Popup");
        obj.transform.localScale = new Vector3(2f, 2f, 2f);
        BouncyScale bouncy = obj.AddComponent<BouncyScale>();
        // A z factor of 0 leaves z alone, so z is checked at 2 on every frame.
        bouncy.scaleFactor = new Vector3(1f, 1f, 0f);
        bouncy.loop = BouncyScale.Loop.OneShotAndDestroy;
        // Starting with min at 2 and max at 0 lets the first frame set both.
        float min = 2f, max = 0f;
        // Stops as soon as the one-shot component destroys itself, after at most 100 steps of 0.02
        // s, which is 2 s.
        for (int i = 0; i < 100 && obj.GetComponent<BouncyScale>() != null; i++)
        {
            EngineLoop.Step(0.02f);
            min = Mathf.Min(min, obj.transform.localScale.x);
            max = Mathf.Max(max, obj.transform.localScale.x);
            Assert.Equal(2f, obj.transform.localScale.z);
        }
        Assert.True(obj.GetComponent<BouncyScale>() == null);
        // The bounce goes below 1 and above 2 on x, and it ends back at the starting scale of 2.
        Assert.True(min < 1f && max > 2f);
        Assert.Equal(new Vector3(2f, 2f, 2f), obj.transform.localScale);
    }

    private static void FixedFrames(GameObject obj, int n)
    {
        for (int i = 0; i < n; i++)
            EngineLoop.Step(Time.fixedDeltaTime);
    }

    [Fact]
    public void BouncyRotationTurnsByItsAmountAndIncrementalGoesOnFromThere()
    {
        EngineLoop.Reset();
        GameObject obj = new GameObject("Arrow");
        // Kept inactive while the fields are set, so they are in place when the object turns on.
        obj.SetActive(false);
        BouncyRotation rotation = obj.AddComponent<BouncyRotation>();
        rotation.rotationAmount_degrees = new Vector3(0f, 0f, 45f);
        rotation.speed = new Vector3(0f, 0f, 90f);
        rotation.bounceSize = 0f;
        rotation.direction = BouncyRotation.Direction.Incremental;
        obj.SetActive(true);
        FixedFrames(obj, 10);
        // After 10 fixed steps the turn is only partway to 45 degrees; by 40 it has stopped at 45.
        Assert.InRange(obj.transform.eulerAngles.z, 10f, 20f);
        FixedFrames(obj, 30);
        Assert.Equal(45f, obj.transform.eulerAngles.z, 0.01f);
        // In Incremental mode a second Go turns another 45 degrees from where the arrow stands,
        // reaching 90.
        rotation.Go();
        FixedFrames(obj, 40);
        Assert.Equal(90f, obj.transform.eulerAngles.z, 0.01f);
    }

    [Fact]
    public void BouncyRotationTurnsBackForANegativeAmountAndEndsTheSyncedShot()
    {
        EngineLoop.Reset();
        GameObject obj = new GameObject("Arrow");
        obj.SetActive(false);
        BouncyRotation rotation = obj.AddComponent<BouncyRotation>();
        rotation.rotationAmount_degrees = new Vector3(0f, 0f, -45f);
        rotation.speed = new Vector3(0f, 0f, 90f);
        rotation.bounceSize = 0f;
        rotation.loop = BouncyRotation.Loop.OneShotAndDestroy;
        obj.SetActive(true);
        FixedFrames(obj, 40);
        // A turn of -45 degrees reads back as 315 because Euler angles are reported in the 0 to
        // 360 range.
        Assert.Equal(315f, obj.transform.eulerAngles.z, 0.01f);
        Assert.True(obj.GetComponent<BouncyRotation>() == null);
    }

    [Fact]
    public void LerperWaitsItsDelayThenReachesTheTargetAndFiresItsEventOnce()
    {
        EngineLoop.Reset();
        Transform seat = new GameObject("Seat").transform;
        seat.position = new Vector3(10f, 0f, 0f);
        GameObject card = new GameObject("Card");
        sc_Lerper lerper = card.AddComponent<sc_Lerper>();
        lerper.targetRotation = 90f;
        lerper.targetScale = 3f;
        int fired = 0;
        float firedAt = 0f;
        lerper.animationEvent = () => { fired++; firedAt = card.transform.position.x; };
        lerper.animationEventPercentage = 0.5f;
        // Three 0.1 s steps leave the card where it was, which matches the 0.3 s delay; the end
        // position is the seat plus the (0, 2, 0) offset, giving (10, 2, 0).
        lerper.Go(seat, new Vector3(0f, 2f, 0f), 0.3f, 2f);
        for (int i = 0; i < 3; i++) EngineLoop.Step(0.1f);
        Assert.Equal(Vector3.zero, card.transform.position);
        // The loop stops once the lerper disables itself at the target.
        for (int i = 0; i < 20 && lerper.enabled; i++) EngineLoop.Step(0.1f);
        Assert.False(lerper.enabled);
        Assert.True(lerper.Finished());
        Assert.Equal(new Vector3(10f, 2f, 0f), card.transform.position);
        Assert.Equal(new Vector3(3f, 3f, 3f), card.transform.localScale);
        Assert.Equal(90f, card.transform.eulerAngles.z, 0.01f);
        Assert.Equal(1, fired);
        // The event fires once, at the halfway setting, while the card is between x 5 and just
        // short of 10.
        Assert.InRange(firedAt, 5f, 9.9f);
    }

    [Fact]
    public void SpinnerTurnsAFixedAngleAFrameAndScSpinnerShowsItsMessage()
    {
        EngineLoop.Reset();
        GameObject wheel = new GameObject("Wheel");
        wheel.AddComponent<Spinner>();
        EngineLoop.Step(0.1f);
        EngineLoop.Step(0.5f);
        // Two frames of very different length both end at 350 degrees, so the turn per frame does
        // not depend on delta time.
        Assert.Equal(350f, wheel.transform.localEulerAngles.z, 0.01f);

        GameObject popup = new GameObject("Spinner");
        sc_Spinner spinner = popup.AddComponent<sc_Spinner>();
        spinner.messageLabel = new GameObject("Message").AddComponent<UILabel>();
        // Adding the component registers it as the helper's instance.
        Assert.Same(spinner, SpinnerHelper.instance);
        spinner.Hide();
        Assert.False(popup.activeSelf);
        spinner.Show("Connecting...");
        Assert.True(popup.activeSelf);
        Assert.Equal("Connecting...", spinner.messageLabel.text);
    }

    [Fact]
    public void ContinuousRotationPastItsTimeStopsNearZeroRotation()
    {
        EngineLoop.Reset();
        GameObject star = new GameObject("icon_star");
        sc_ContinuosRotation rotation = star.AddComponent<sc_ContinuosRotation>();
        (rotation.speed, rotation.duration) = (90f, 1f);
        // Two seconds in, with a duration of 1 s, the rotation is still running; after five it has
        // stopped near a whole turn.
        for (int i = 0; i < 20; i++) EngineLoop.Step(0.1f);
        Assert.True(rotation.enabled);
        for (int i = 0; i < 30; i++) EngineLoop.Step(0.1f);
        Assert.False(rotation.enabled);
        Assert.True(star.transform.eulerAngles.z < 4f || star.transform.eulerAngles.z > 356f);
    }

    [Fact]
    public void ToastShrinksFadingWithItsScaleThenIsDestroyed()
    {
        EngineLoop.Reset();
        GameObject toast = new GameObject("Toast");
        UILabel label = toast.AddComponent<UILabel>();
        label.color = Color.red;
        toast.AddComponent<sc_FX_ShrinkingToast>().speed = 2f;
        toast.AddComponent<sc_FX_ScaleToAlphaFade>().label = label;
        EngineLoop.Step(0.1f);
        // One 0.1 s step at speed 2 takes the scale from 1 to 0.8, and the label's red and alpha
        // read 0.8 as well.
        Assert.Equal(0.8f, toast.transform.localScale.x, 0.0001f);
        Assert.Equal(0.8f, label.color.r, 0.0001f);
        Assert.Equal(0.8f, label.color.a, 0.0001f);
        // Destroyed objects compare equal to null here, which ends the loop.
        for (int i = 0; i < 100 && toast != null; i++) EngineLoop.Step(0.1f);
        Assert.True(toast == null);
    }

    private static TweenPosition Tween(GameObject parent, int group, float duration)
    {
        GameObject obj = new GameObject("Tween");
        obj.transform.parent = parent.transform;
        TweenPosition tween = obj.AddComponent<TweenPosition>();
        // Left disabled so that only a play can start it; the group decides which play picks it
        // up.
        tween.enabled = false;
        tween.tweenGroup = group;
        tween.duration = duration;
        tween.to = new Vector3(0f, 10f, 0f);
        return tween;
    }

    [Fact]
    public void OptimizedPlayTweenPlaysItsGroupAfterTheRunningOneAndReportsOnce()
    {
        EngineLoop.Reset();
        GameObject camera = new GameObject("Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        // The UICamera's event mask is what blockInteraction turns off while tweens play.
        UICamera cam = camera.AddComponent<UICamera>();
        GameObject menu = new GameObject("Menu");
        OptimizedPlayTween play = menu.AddComponent<OptimizedPlayTween>();
        play.includeChildren = true;
        play.tweenGroup = 1;
        play.blockInteraction = true;
        Tween(menu, 1, 0.2f);
        // Group 1 holds a 0.2 s and a 0.5 s tween; the group-2 tween must never run.
        TweenPosition slow = Tween(menu, 1, 0.5f), other = Tween(menu, 2, 0.2f);
        int finished = 0;
        play.onFinished.Add(new EventDelegate(() => finished++));
        EngineLoop.Step(0.02f);

        play.Play(true);
        // Only the two group-1 tweens count, and input is blocked with a mask of 0.
        Assert.Equal(2, play.ActiveAnimations);
        Assert.Equal(0, (int)cam.eventReceiverMask);
        for (int i = 0; i < 15; i++) EngineLoop.Step(0.02f);
        // After 0.3 s the 0.2 s tween is done and the 0.5 s one is still running.
        Assert.Equal(1, play.ActiveAnimations);
        play.Play(false);
        // The reverse play waits: the slow tween is still going forward.
        Assert.Equal(AnimationOrTween.Direction.Forward, slow.direction);
        for (int i = 0; i < 15; i++) EngineLoop.Step(0.02f);
        Assert.Equal(1, finished);
        // Once the forward play ends, it reports once and the queued reverse starts both group-1
        // tweens.
        Assert.Equal(AnimationOrTween.Direction.Reverse, slow.direction);
        Assert.Equal(2, play.ActiveAnimations);
        for (int i = 0; i < 30; i++) EngineLoop.Step(0.02f);
        Assert.Equal(2, finished);
        // After the reverse ends, input is restored on layers 9, 10 and 11, and the group-1 tweens
        // are back at the start.
        Assert.Equal((1 << 9) | (1 << 10) | (1 << 11), (int)cam.eventReceiverMask);
        Assert.Equal(Vector3.zero, slow.transform.localPosition);
        Assert.False(other.enabled);
        Assert.Equal(Vector3.zero, other.transform.localPosition);
    }

    [Fact]
    public void OptimizedPlayTweenCountsEachTweenOnceWhenItsObjectIsOffAndWaitsForTheOthers()
    {
        EngineLoop.Reset();
        GameObject camera = new GameObject("Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<UICamera>();
        GameObject menu = new GameObject("Menu"), hidden = new GameObject("Portrait");
        hidden.transform.parent = menu.transform;
        OptimizedPlayTween play = menu.AddComponent<OptimizedPlayTween>();
        play.includeChildren = true;
        play.tweenGroup = 1;
        // The tween under the inactive Portrait is not counted; the 0.1 s and 0.4 s tweens on Menu
        // are.
        Tween(hidden, 1, 0.2f);
        TweenPosition quick = Tween(menu, 1, 0.1f);
        Tween(menu, 1, 0.4f);
        hidden.SetActive(false);
        int finished = 0;
        play.onFinished.Add(new EventDelegate(() => finished++));
        EngineLoop.Step(0.02f);

        // One tween sits under an inactive panel; another ends and its object is then turned off.
        play.Play(true);
        EngineLoop.Step(0.02f);
        EngineLoop.Step(0.02f);
        Assert.Equal((0, 2), (finished, play.ActiveAnimations));
        for (int i = 0; i < 6; i++) EngineLoop.Step(0.02f);
        // After 0.16 s the quick tween has ended; turning its object off afterward must not count
        // it a second time.
        quick.gameObject.SetActive(false);
        EngineLoop.Step(0.02f);
        Assert.Equal((0, 1), (finished, play.ActiveAnimations));
        for (int i = 0; i < 15; i++) EngineLoop.Step(0.02f);
        // The 0.4 s tween ends after 0.46 s, and onFinished fires once with nothing left running.
        Assert.Equal((1, 0), (finished, play.ActiveAnimations));
    }

    [Fact]
    public void TweenColliderEnablesTheColliderOnceTheTweenLeavesItsStart()
    {
        EngineLoop.Reset();
        GameObject button = new GameObject("Button");
        BoxCollider box = button.AddComponent<BoxCollider>();
        TweenCollider tween = button.AddComponent<TweenCollider>();
        tween.duration = 0.5f;
        tween.ResetToBeginning();
        // At the start of the tween the collider is off, and it comes on as soon as the tween
        // moves away from its start.
        Assert.False(box.enabled);
        EngineLoop.Step(0.05f);
        Assert.True(box.enabled);
        for (int i = 0; i < 20; i++) EngineLoop.Step(0.05f);
        Assert.True(box.enabled);
        tween.PlayReverse();
        for (int i = 0; i < 20; i++) EngineLoop.Step(0.05f);
        // Playing back to the start turns the collider off again.
        Assert.False(box.enabled);
    }
}
