/*
 * Exercises the helper library's small utilities: file helpers that write to a temporary location,
 * clamped and bouncing float wrappers, an integer that eases toward a target, and extension
 * methods on lists, transforms and parsed JSON arrays. Each fact builds its own objects and checks
 * the values they return, so no fact depends on another fact's state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BelbeRio.DataTypes;
using BelbeRio.IO;
using Daltebex;
using SimpleJSON;
using UnityEngine;
using Xunit;

public class HelperLibraryTests
{
    [Fact]
    public void IOHelperRoundTripsAClassAndAppendsCsvRows()
    {
        // A GUID in the folder name keeps repeated or parallel runs from sharing files. The folder
        // is deleted recursively at the end.
        string dir = Path.Combine(Path.GetTempPath(), "iohelper-" + Guid.NewGuid());
        Assert.True(IOHelper.CreateFolder(dir));
        string bin = Path.Combine(dir, "data.bin");
        Assert.True(IOHelper.SerializeClass(new List<string> { "coppe", "denari" }, bin));
        // The object read back is cast to the list type. Assert.Equal then compares element by
        // element, so an equal copy passes.
        Assert.Equal(new List<string> { "coppe", "denari" }, (List<string>)IOHelper.DeserializeClass(bin, typeof(List<string>)));

        string csv = Path.Combine(dir, "stats.csv");
        // The last argument chooses whether to append: false starts the file and true adds a row.
        // The expected text shows a semicolon after every value, rows joined by CRLF, and no line
        // break after the last row.
        IOHelper.WriteCSVFile(csv, new[] { 1, 0, 5 }, false);
        IOHelper.WriteCSVFile(csv, new[] { 0, 1, 7 }, true);
        Assert.Equal("1;0;5;\r\n0;1;7;", File.ReadAllText(csv));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void IOHelperRefusesAFileHoldingAnotherTypeThanAskedFor()
    {
        string bin = Path.Combine(Path.GetTempPath(), "iohelper-" + Guid.NewGuid() + ".bin");
        Assert.True(IOHelper.SerializeClass(new System.Collections.ArrayList { "coppe", 7 }, bin));
        // An ArrayList holding a string and an int is written, then read back as List<string>. The
        // helper is expected to throw SerializationException instead of returning an object of the
        // wrong type.
        Assert.Throws<System.Runtime.Serialization.SerializationException>(() => IOHelper.DeserializeClass(bin, typeof(List<string>)));
        File.Delete(bin);
    }

    [Fact]
    public void ClampedFloatStaysWithinItsBounds()
    {
        ClampedFloat f = new ClampedFloat(0f, 10f, 4f);
        // The value starts at 4 within [0, 10]. Adding 20 gives 24, which AddDelta clamps to the
        // upper bound 10 and returns.
        Assert.Equal(10f, f.AddDelta(20f));
        // The += operator clamps too: 10 - 15 = -5 becomes 0.
        f += -15;
        Assert.Equal(0f, (float)f);
        // Raising Min above the current value pulls the value up to the new bound, so 0 becomes 2.
        f.Min = 2f;
        Assert.Equal(2f, f.Value);
        // The + operator yields a separate object: g holds 2 + 3 = 5 while f keeps 2.
        ClampedFloat g = f + 3;
        Assert.Equal(2f, f.Value);
        Assert.Equal(5f, g.Value);
        Assert.False(f == null);
        Assert.True(f != null);
        // Both objects hold value 4 and minimum 0 but differ in maximum, and they must compare
        // unequal.
        Assert.False(new ClampedFloat(0f, 10f, 4f) == new ClampedFloat(0f, 5f, 4f));
    }

    [Fact]
    public void BouncyFloatTravelsToTheOtherEndAndBack()
    {
        BouncyFloat b = new BouncyFloat(0f, 1f, 2f, 0f, 0f, false);
        Assert.True(b.Go());
        // Twenty updates of 0.1 add up to 2, the third constructor argument, which is enough to
        // reach the other end.
        for (int i = 0; i < 20; i++) b.Update(0.1f);
        Assert.Equal(BouncyFloat.Status.Right, b.currentStatus);
        Assert.Equal(1f, b.Value);
        Assert.True(b.Go());
        for (int i = 0; i < 20; i++) b.Update(0.1f);
        Assert.Equal(BouncyFloat.Status.Left, b.currentStatus);
        Assert.Equal(0f, b.Value);
        Assert.True(b.Go());
        b.Update(0.1f);
        b.Update(0.1f);
        // Resetting after two partial steps must return it to the left end at value 0, even after
        // one more Update.
        b.Reset();
        b.Update(0.1f);
        Assert.Equal(BouncyFloat.Status.Left, b.currentStatus);
        Assert.Equal(0f, b.Value);
        // With a zero third argument, Go refuses to start and returns false.
        Assert.False(new BouncyFloat(0f, 1f, 0f, 0f, 0f, false).Go());
    }

    [Fact]
    public void NumberFollowerReachesItsTargetWithoutOvershooting()
    {
        NumberFollower n = new NumberFollower(100, 1f);
        n.targetValue = 1000;
        int last = n.Value;
        // The loop stops once 1000 is reached. The cap of 10000 iterations turns a follower that
        // never arrives into a failure instead of a hang.
        for (int i = 0; i < 10000 && n.Value != 1000; i++)
        {
            n.Update(0.05f);
            // Each step may only keep or raise the value, and it never passes 1000.
            Assert.InRange(n.Value, last, 1000);
            last = n.Value;
        }
        Assert.Equal(1000, n.Value);
        n.targetValue = 40;
        // ClampToTarget jumps straight to the target, here down from 1000 to 40.
        n.ClampToTarget();
        Assert.Equal(40, n.Value);
        n.targetValue = 700;
        n.ClampToTarget(0);
        n.targetValue = 700;
        Assert.Equal(700, n.targetValue);
    }

    [Fact]
    public void DaltebexExtensionsSetOneAxisAndFindItems()
    {
        List<int> list = new List<int> { 1 };
        // AddOnce returns false for an item already present and true once it adds a new one.
        Assert.False(list.AddOnce(1));
        Assert.True(list.AddOnce(2));

        Transform t = new GameObject("card").transform;
        t.localPosition = new Vector3(1f, 2f, 3f);
        // Only x changes, so y and z keep 2 and 3. Approximately is used because the components
        // are floats.
        t.SetLocalPositionX(9f);
        Assert.True(t.localPosition.Approximately(new Vector3(9f, 2f, 3f)));
        Assert.Same(t, new[] { t }.FindInArray("card"));
        // The name lookup is case-sensitive: "Card" does not find the object named "card".
        Assert.Null(new[] { t }.FindInArray("Card"));

        JSONArray array = (JSONArray)JSON.Parse("[\"a\",\"b\"]");
        Assert.True(array.Contains("b"));
        Assert.False(array.Contains("c"));
    }
}
