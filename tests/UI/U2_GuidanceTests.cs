using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tests.UI
{
    public class U2_Tests : EngineTest
    {
        NUXManager MakeNux()
        {
            PersistantSingletonMonobehaviour<NUXManager>.instance = null;
            var nux = Add<NUXManager>();
            Set(nux, "nUXSequence", new List<NUXTarget> { NUXTarget.GizmoTestDriveAssociation, NUXTarget.GizmoBuildAssociation, NUXTarget.PlayAssociation });
            Set(nux, "startingTarget", NUXTarget.GizmoTestDriveAssociation);
            var anim = Add<MaterialAnimator>();
            var data = Activator.CreateInstance(typeof(MaterialAnimator).GetField("_data", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).FieldType, true);
            Set(anim, "_data", data);
            Set(nux, "_testDriveMaterialAnimator", anim);
            return nux;
        }

        [Fact]
        public void U2_NuxSequencerAdvancesAndPersists()
        {
            LoginManager.player = new ServerPlayer { states = new int[0] };
            ProgressionDataManager.playerForceFactorResponse = null;
            NUXManager.nUXElements.Clear();
            SingleMonoBehaviour<u.Server>.instance = null;
            var nux = MakeNux();
            nux.Enter();
            Assert.True(nux.isActive);
            Assert.Equal(NUXTarget.GizmoTestDriveAssociation, nux.target);
            Assert.False(nux.TryAdvanceTarget(NUXTarget.PlayAssociation)); // not the current step
            Assert.True(nux.TryAdvanceTarget(NUXTarget.GizmoTestDriveAssociation));
            Assert.True(nux.HasCompletedTarget(NUXTarget.GizmoTestDriveAssociation) && !nux.HasCompletedTarget(NUXTarget.GizmoBuildAssociation));
            Assert.False(nux.HasCompletedTarget(NUXTarget.CommonsUnlocked)); // outside the sequence while active

            // restart: progress comes back from the prefs file
            PlayerPrefs.Save();
            EngineHost.Reset();
            SingleMonoBehaviour<u.Server>.instance = null;
            Add<u.Server>(); // completing the tutorial saves the player state on the server
            nux = MakeNux();
            nux.Enter();
            Assert.Equal(NUXTarget.GizmoBuildAssociation, nux.target);
            nux.TryAdvanceTarget(NUXTarget.GizmoBuildAssociation);
            nux.TryAdvanceTarget(NUXTarget.PlayAssociation); // last step ends the tutorial
            Assert.False(nux.isActive);
            Assert.True(LoginManager.HasPlayerState(PlayerState.CompletedNUX) && nux.HasCompletedTarget(NUXTarget.CommonsUnlocked));
            Assert.False(nux.TryAdvanceTarget(NUXTarget.PlayAssociation));
        }
    }
}
