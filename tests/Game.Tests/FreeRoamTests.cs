/*
 * Drives the booted hall with Player commands and single frames to check walking, the centre
 * prompt, the pause menu and its volumes, exit confirmation, inspecting the recipe book and
 * dragging the goat skull. The player starts at z 0 and the camera returns to (0, 1.6, 0). Turning
 * 900 faces +x toward the skull, while -900 faces the book.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class FreeRoamTests : HallTest
    {
        [Fact]
        public void WalkingAndTurningMoveThePlayerAlongTheViewWithFootsteps()
        {
            Transform player = Find("Player").transform;
            Play("down w");
            // Held W is stepped 60 frames by hand, and the footstep flag is ORed each frame
            // because the clip need not be playing on any one frame.
            bool footstep = false;
            for (int frame = 0; frame < 60; frame++)
            {
                PlayerLoop.Step();
                footstep |= Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None).Any(s => s.isPlaying && s.clip.name == "Footstep");
            }
            Play("up w");
            Assert.True(footstep);
            // From z 0, 60 held frames put the player between 4 and 5.
            Assert.InRange(player.position.z, 4f, 5f);

            // Turning 900 makes forward +x, so half a second of W moves x to between 2 and 2.5.
            Play("look 900 0", "key w 0.5");
            Assert.InRange(player.position.x, 2f, 2.5f);
            Assert.InRange(Camera.main.transform.forward.x, 0.99f, 1.01f);

            // The hall's right wall (x 11) stops the walk.
            Play("key w 3");
            Assert.InRange(player.position.x, 10.6f, 10.7f);
        }

        [Fact]
        public void CentrePromptFollowsWhatIsInView()
        {
            Assert.Contains("text Dot:", Play("screen"));
            string atBook = Play("look -900 0", "wait 0.1", "screen");
            Assert.Contains("text Interact Prompt: [E] Interact", atBook);
            Assert.DoesNotContain("text Dot:", atBook);
            // From the book, +1800 ends at a net +900, facing the skull that shows the drag
            // prompt.
            Assert.Contains("text Drag Prompt: [LMB] Drag", Play("look 1800 0", "wait 0.1", "screen"));
        }

        [Fact]
        public void PauseMenuStopsTimeAndKeepsVolumesAcrossRestarts()
        {
            Transform player = Find("Player").transform;
            string paused = Play("key escape", "key w 0.5", "screen");
            Assert.Contains("time scale: 0", paused);
            Assert.Equal(0f, player.position.z, 3);

            Play("slider master volume 0.3", "slider music volume 0.2", "slider sfx volume 0.1", "slider ui volume 0.4", "slider ambient volume 0.5");
            Assert.Equal(0.3f, AudioManager.Instance.GetCurrentMasterVolume(), 3);
            Assert.Contains("text master Value: 30", Play("screen"));

            Assert.Contains("time scale: 1", Play("ui Continue", "screen"));
            Play("key w 0.5");
            Assert.True(player.position.z > 1f);

            // Booting again restarts the hall; the sliders must reopen at the set values and the
            // sfx volume stay 0.1.
            UnityPlayer.Boot();
            string restarted = Play("key escape", "screen");
            Assert.Contains("slider master Volume = 0.30", restarted);
            Assert.Contains("slider ambient Volume = 0.50", restarted);
            Assert.Equal(0.1f, AudioManager.Instance.GetCurrentSfxVolume(), 3);
        }

        [Fact]
        public void ExitAsksToConfirm()
        {
            Assert.Contains("button Exit No Button \"No\"", Play("key escape", "ui Exit", "screen"));
            Assert.DoesNotContain("Exit No Button", Play("ui No", "screen"));
            Assert.False(PlayerLoop.QuitRequested);
            // The menu stays open after No, so Exit can be pressed again without Escape.
            Play("ui Exit", "ui Yes");
            Assert.True(PlayerLoop.QuitRequested);
        }

        [Fact]
        public void RecipeBookIsInspectedAndLeftWithInteract()
        {
            var player = The<PlayerStateMachine>();
            string inspecting = Play("look -900 0", "key e", "wait 1", "screen");
            Assert.IsType<PlayerInspectState>(player.CurrentState);
            Assert.Contains("cursor: None visible=True", inspecting);
            Assert.True(Vector3.Distance(Camera.main.transform.position, Find("Book Camera Point").transform.position) < 0.01f);

            string back = Play("key e", "wait 1", "screen");
            Assert.IsType<PlayerMoveState>(player.CurrentState);
            Assert.Contains("cursor: Locked visible=False", back);
            // The second E restores move state, a locked hidden cursor and the camera at the start
            // position.
            Assert.Contains("camera: pos (0.00, 1.60, 0.00)", back);
        }

        [Fact]
        public void WorldItemIsCarriedWhileDragIsHeldAndDropped()
        {
            Transform skull = Find("Goat Skull").transform;
            Play("look 900 0", "mousedown", "look -900 0", "wait 0.5");
            Assert.True(skull.GetComponent<DraggableObject>().IsDragging);
            // Carried, the skull sits 1.5 ahead of the camera at eye height, within 0.1.
            Assert.True(Vector3.Distance(skull.position, new Vector3(0f, 1.6f, 1.5f)) < 0.1f);

            Play("mouseup", "wait 1.5");
            Assert.False(skull.GetComponent<DraggableObject>().IsDragging);
            // Released, it falls near where it was let go: low y, z within 0.2 of 1.5.
            Assert.InRange(skull.position.y, 0.1f, 0.2f);
            Assert.InRange(skull.position.z, 1.3f, 1.7f);
        }
    }
}
