/*
 * Drives the game through a scripted host that takes text commands and renders the screen as text,
 * then checks player fields, named parts of the kitchen and that text. xUnit builds a new
 * GameTests instance for each test, so each test starts its own session through host.Start with
 * the listed names. The first name is the local player You, and Bob is whichever player holds
 * number 1. Do feeds commands in order, and the helpers read back the prompt, the items on the
 * ground and the screen string, so assertions rest on both object state and rendered output.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test for each thing the game lets a player do, driven through the start's kitchen and
/// controls, then the rules that these rest on.
/// </summary>
public class GameTests
{
    readonly Host host = new Host();

    NetworkGamePlayer You => host.Player;

    /// <summary>
    /// Bob is looked up by player number on every use rather than held, so after Bob leaves the
    /// lookup finds no match, and the leave test expects null there.
    /// </summary>
    NetworkGamePlayer Bob => host.Manager.GamePlayers.Find(p => p.PlayerNumber == 1);

    // With sensitivity 1 the body turns a degree for 50 units of mouse x.
    static string Turn(float degrees) => $"delta {degrees * 50} 0";

    /// <summary>
    /// Commands run in the order given and host.Do's result is discarded, so a test that needs that
    /// result, like quitting, calls host.Do directly.
    /// </summary>
    void Do(params string[] lines) => Array.ForEach(lines, line => host.Do(line));

    string Prompt => Kitchen.Get<TMP_Text>(You, "promptText").text;

    /// <summary>
    /// Splits the rendered screen on ", " and counts entries holding the enum name followed by "
    /// at", such as "BEEF at", so two beef items on the ground give 2.
    /// </summary>
    int OnGround(Item.ItemID id) => host.Screen().Split(", ").Count(part => part.Contains(id + " at"));

    [Fact]
    public void HostingSpawnsPlayerZeroReady()
    {
        host.Start("Ann");
        Assert.Equal(0, You.PlayerNumber);
        Assert.Equal(Item.ItemID.EMPTY, You.item.ID);
        Assert.True(You.playerCamera.gameObject.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.Equal("Ann", Kitchen.Get<TMP_Text>(You, "nameText").text);
        Assert.Equal(42, Kitchen.Get<RectTransform>(Kitchen.Get<NameTextHandler>(You, "nameTextHandler"), "backgroundImage").sizeDelta.x);
        Assert.Contains("Score: 0 | Top:  | Version 1.0", host.Screen());
    }

    [Fact]
    public void JoinersTakeTheFourSlotsThenSpectate()
    {
        host.Start("Ann", "Bob", "Cy", "Di", "Eve");
        Assert.Equal(new[] { 0, 1, 2, 3 }, host.Manager.GamePlayers.Select(p => p.PlayerNumber));
        // Each of the first four joiners gets a team equal to its player number, and the fifth
        // becomes a spectre.
        Assert.Equal(new[] { 0, 1, 2, 3 }, host.Manager.GamePlayers.Select(p => p.TeamNumber));
        Assert.Single(host.Manager.GameSpectres);
        Do("tab");
        Assert.Contains("Player list: Ann 0 | Bob 0 | Cy 0 | Di 0", host.Screen());
    }

    [Fact]
    public void WalkingFollowsTheFacingOnceAllowed()
    {
        host.Start("Ann");
        // With CanMove false, the w input leaves the position untouched.
        You.CanMove = false;
        Do("w 10");
        Assert.Equal(0, You.transform.position.z);
        You.CanMove = true;
        // Turn(90) sends "delta 4500 0", a quarter turn, so ten steps of w move the body one unit
        // along x instead of along z.
        Do(Turn(90), "w 10");
        Assert.Equal(1, You.transform.position.x, 2);
        Assert.Equal(0, You.transform.position.z, 2);
    }

    [Fact]
    public void LookingTurnsAndPitchesWithinStraightUpAndDown()
    {
        host.Start("Ann");
        // At 50 units per degree, -1500 on y pitches the camera by 30 degrees and the head
        // follows. The later, larger moves stop at the 90 limit, and a pitch of -90 reads back as
        // 270 in eulerAngles.
        Do(Turn(90), "delta 0 -1500");
        Assert.Equal(90, You.transform.eulerAngles.y, 2);
        Assert.Equal(30, You.playerCamera.transform.eulerAngles.x, 2);
        Assert.Equal(30, Kitchen.Get<GameObject>(You, "head").transform.eulerAngles.x, 2);
        Do("delta 0 -1000 5");
        Assert.Equal(90, You.playerCamera.transform.eulerAngles.x, 2);
        Do("delta 0 2000 10");
        Assert.Equal(270, You.playerCamera.transform.eulerAngles.x, 2);
    }

    [Fact]
    public void PromptsNameWhatIsLookedAtWithItsKey()
    {
        host.Start("Ann", "Bob");
        Do(Turn(30));
        Assert.Equal("Press E to pick up BEEF", Prompt);
        Do(Turn(210));
        Assert.Equal("Press LeftButton to punch", Prompt);
        // Pitching far down moves the look off everything, which leaves an empty prompt.
        Do(Turn(30), "delta 0 -3000");
        Assert.Equal("", Prompt);
        // Setting item directly skips any pickup, so the grating prompt comes only from holding
        // block cheese.
        You.item = new Item(Item.ItemID.BLOCK_CHEESE);
        Do("delta 0 3000", Turn(-90));
        Assert.Equal("Look up and down to grate", Prompt);
    }

    [Fact]
    public void PickedUpItemsShowInBothDisplays()
    {
        host.Start("Ann");
        Do(Turn(30), "e");
        Assert.Equal(Item.ItemID.BEEF, You.item.ID);
        Assert.Equal(0, OnGround(Item.ItemID.BEEF));
        Assert.Contains("Holding: BEEF", host.Screen());
        Assert.Equal("BEEF", Kitchen.Get<ItemDisplay>(You, "itemDisplay").gameObject.GetComponentsInChildren<ItemMesh>(true).Single(m => m.gameObject.activeSelf).gameObject.name);
        You.item = new Item(Item.ItemID.TACO) { DisplayLevel = 3 };
        // DisplayLevel and NumTimesCut show in the text only after a step, which is why each
        // change is followed by a wait.
        Do("wait");
        Assert.Contains("Holding: TACO, 3 of 5 layers", host.Screen());
        You.item = new Item(Item.ItemID.SLICED_BREAD) { NumTimesCut = 2 };
        Do("wait");
        Assert.Contains("Holding: SLICED_BREAD, depth 0.75", host.Screen());
    }

    [Fact]
    public void DroppingThrowsTheItemInFront()
    {
        host.Start("Ann");
        Do(Turn(30), "e", "q");
        Assert.Equal(Item.ItemID.EMPTY, You.item.ID);
        Assert.Equal(1, OnGround(Item.ItemID.BEEF));
        Assert.Equal("Press E to pick up BEEF", Prompt);
    }

    [Fact]
    public void GratingDropsAShredEachMaxGrateUntilTheBlockIsUsedUp()
    {
        host.Start("Ann");
        // After taking the block, the player faces the grater and starts at 550 units of pitch, so
        // the alternating swings of 1100 cross the same range each time.
        Do(Turn(60), "e", Turn(120), "delta 0 550");
        int[] shreds = Enumerable.Range(1, 9).Select(swing =>
        {
            Do($"delta 0 {(swing % 2 == 1 ? -1100 : 1100)}");
            return OnGround(Item.ItemID.SHREDDED_CHEESE);
        }).ToArray();
        // A shred lands on swings 3, 6 and 9, and after the third shred the block is gone from the
        // hand.
        Assert.Equal(new[] { 0, 0, 1, 1, 1, 2, 2, 2, 3 }, shreds);
        Assert.Equal(Item.ItemID.EMPTY, You.item.ID);
        Assert.Equal(11 + 9 * 22, You.Score);
    }

    [Fact]
    public void CuttingTheLettuceWithTheKnifeDropsALettuce()
    {
        host.Start("Ann");
        Do(Turn(120), "e", Turn(150));
        Assert.Equal("Press LeftButton to cut", Prompt);
        // Two cuts, each followed by a pause, drop nothing, and the third cut drops one lettuce.
        Do("leftButton", "wait 10", "leftButton", "wait 10");
        Assert.Equal(0, OnGround(Item.ItemID.LETTUCE));
        Do("leftButton", "wait 10");
        Assert.Equal(1, OnGround(Item.ItemID.LETTUCE));
    }

    [Fact]
    public void TacoTakesItsPartsInOrderThenIsPickedUp()
    {
        host.Start("Ann");
        Do(Turn(90));
        Item.ItemID[] parts = { Item.ItemID.SHREDDED_CHEESE, Item.ItemID.BEEF, Item.ItemID.BEEF, Item.ItemID.LETTUCE, Item.ItemID.SHREDDED_CHEESE, Item.ItemID.SHREDDED_CHEESE, Item.ItemID.SHREDDED_CHEESE };
        bool[] taken = parts.Select(id =>
        {
            You.item = new Item(id);
            Do("e");
            return You.item.ID == Item.ItemID.EMPTY;
        }).ToArray();
        // The station refuses parts out of order: cheese first is refused, and a second beef is
        // refused once beef is placed. Lettuce and then three cheeses are each taken.
        Assert.Equal(new[] { false, true, false, true, true, true, true }, taken);
        Assert.Contains("Taco station: Beef Lettuce Cheese1 Cheese2 Cheese3 (ready)", host.Screen());
        Assert.Equal(6, You.Score);
        Do("e");
        Assert.Equal(Item.ItemID.TACO, You.item.ID);
        Assert.Equal(5, You.item.DisplayLevel);
        // Picking up the finished taco removes the station's Taco object from the scene.
        Assert.Null(UnityEngine.Object.FindObjectOfType<Taco>());
    }

    [Fact]
    public void CustomerTakesOnlyTheTaco()
    {
        host.Start("Ann");
        You.item = new Item(Item.ItemID.BEEF);
        Do("e");
        // While beef is held, the customer shows no prompt, and e leaves the beef in hand.
        Assert.Equal("", Prompt);
        Assert.Equal(Item.ItemID.BEEF, You.item.ID);
        You.item = new Item(Item.ItemID.TACO) { DisplayLevel = 5 };
        Do("wait");
        Assert.Equal("Press E to give to customer", Prompt);
        Do("e", "tab");
        Assert.Equal(Item.ItemID.EMPTY, You.item.ID);
        Assert.Contains("Score: 5 |", host.Screen());
        Assert.Contains("Player list: Ann 5", host.Screen());
    }

    [Fact]
    public void PunchKnocksBackAndDisarmsOnlyAnotherTeam()
    {
        host.Start("Ann", "Bob");
        Bob.item = new Item(Item.ItemID.BEEF);
        Bob.TeamNumber = 0;
        // With Bob on team 0 as well, the punch leaves his beef in place.
        Do(Turn(240), "leftButton", "wait 10");
        Assert.Equal(Item.ItemID.BEEF, Bob.item.ID);
        Bob.TeamNumber = 1;
        Vector3 before = Bob.transform.position;
        Do("leftButton");
        Assert.Equal(Item.ItemID.EMPTY, Bob.item.ID);
        // The kitchen's own beef and the dropped one.
        Assert.Equal(2, OnGround(Item.ItemID.BEEF));
        Assert.True(Kitchen.Get<Animator>(Bob, "ThirdPersonAnimator").GetCurrentAnimatorStateInfo(0).IsName("Hit"));
        Assert.True(You.GetComponent<AudioSource>().isPlaying);
        // Knockback is asserted only after ten more steps.
        Do("wait 10");
        Assert.True(Vector3.Distance(before, Bob.transform.position) > 1);
    }

    [Fact]
    public void PunchCostsStaminaByTierAndWaitsOutItsCooldown()
    {
        host.Start("Ann");
        // Each stamina level gets two clicks in one step, then a read, then 40 steps of waiting,
        // so cooldown and regain from one case stay out of the next.
        float[] after = new[] { 90f, 70f, 50f, 20f, -10f }.Select(stamina =>
        {
            You.Stamina = stamina;
            Do("leftButton", "leftButton");
            float left = You.Stamina;
            Do("wait 40");
            return (float)Math.Round(left - 0.6f);
        }).ToArray();
        Assert.Equal(new[] { 82f, 54f, 30f, -10f, -10f }, after);
    }

    [Fact]
    public void StaminaRegainsUpToTheMaxAndTheBarFollows()
    {
        host.Start("Ann");
        // Stamina below zero draws a bar of zero width in pure red.
        You.Stamina = -5;
        Do("wait");
        Assert.Contains("Stamina bar: 0 wide, RGB(1.00, 0.00, 0.00)", host.Screen());
        You.Stamina = 50;
        // Fifty steps from 50 regain 15 points, and the bar is then 130 wide, twice the stamina,
        // with its colour moved toward green.
        Do("wait 50");
        Assert.Equal(65, You.Stamina, 2);
        Assert.Contains("Stamina bar: 130 wide, RGB(0.35, 0.65, 0.00)", host.Screen());
        // Regain stops at 100 however long the wait.
        Do("wait 200");
        Assert.Equal(100, You.Stamina);
    }

    [Fact]
    public void RisenDoughBurstsOnOthersNearby()
    {
        host.Start("Ann", "Bob");
        Bob.item = new Item(Item.ItemID.BEEF);
        // Thrown steeply down, it bursts within reach of both players.
        Do(Turn(150), "e", Turn(90), "delta 0 -3000", "e");
        // The throw empties the hand.
        Assert.Equal(Item.ItemID.EMPTY, You.item.ID);
        Vector3 before = Bob.transform.position;
        Do("wait 60");
        Assert.Equal(Item.ItemID.EMPTY, Bob.item.ID);
        Assert.True(Vector3.Distance(before, Bob.transform.position) > 1);
        // The thrower stays at the origin, so the burst moves only the other player.
        Assert.Equal(0, You.transform.position.magnitude, 2);
    }

    [Fact]
    public void PauseMenuAndPlayerList()
    {
        host.Start("Ann");
        Do("escape");
        Assert.Contains("== Paused == [Resume]", host.Screen());
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Do("resume");
        Assert.DoesNotContain("Paused", host.Screen());
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Do("tab 3");
        Assert.Contains("Player list:", host.Screen());
        // After "tab 3", one more step hides the list again.
        Do("wait");
        Assert.DoesNotContain("Player list:", host.Screen());
    }

    [Fact]
    public void KillFloorRespawns()
    {
        host.Start("Ann");
        // Walking 64 steps after a half turn reaches the kill floor, and the player ends up near
        // the origin again.
        Do(Turn(180), "w 64");
        Assert.True(You.transform.position.magnitude < 0.5f);
    }

    [Fact]
    public void LeavingDropsTheItemAndMovesSpectatorsOn()
    {
        host.Start("Ann", "Bob", "Cy", "Di", "Eve");
        Spectre spectre = host.Manager.GameSpectres[0];
        // Forcing camera 0 first pins the spectre to a known view before Bob leaves, so the move
        // to the next player's camera can be checked.
        spectre.ForceNextCamera(0);
        Bob.item = new Item(Item.ItemID.BEEF);
        Do("leave Bob");
        Assert.Null(Bob);
        // Bob's beef is dropped next to the kitchen's own.
        Assert.Equal(2, OnGround(Item.ItemID.BEEF));
        Assert.Equal(host.Manager.GamePlayers[1].playerCamera.transform.position, spectre.transform.position);
    }

    [Fact]
    public void SavedSensitivityAndRebindsApply()
    {
        // Prefs are read at Start, so the file must exist before it. It is deleted in finally even
        // if Start throws, which keeps it out of other tests.
        File.WriteAllText("PlayerPrefs.txt", "Sensitivity=2\nRebinds={\"bindings\":[{\"action\":\"Player/Interact\",\"path\":\"<Keyboard>/f\"}]}\n");
        try
        {
            host.Start("Ann");
        }
        finally
        {
            File.Delete("PlayerPrefs.txt");
        }
        Do("delta 0 -500");
        // At sensitivity 2, -500 pitches the camera 20 degrees, twice the default rate of 10.
        Assert.Equal(20, You.playerCamera.transform.eulerAngles.x, 2);
        You.UpdateSens(1);
        Do("delta 0 500", Turn(30));
        Assert.Equal("Press F to pick up BEEF", Prompt);
        // After the rebind, e no longer interacts and f does.
        Do("e");
        Assert.Equal(Item.ItemID.EMPTY, You.item.ID);
        Do("f");
        Assert.Equal(Item.ItemID.BEEF, You.item.ID);
    }

    [Fact]
    public void QuittingShowsTheMainMenuWithAFreeCursor()
    {
        host.Start("Ann");
        // host.Do returns false for quit, so it is called directly rather than through Do.
        Assert.False(host.Do("quit"));
        // The menu title and the cursor line take exactly 38 characters with \n line ends.
        Assert.Equal("== Main menu ==\nCursor: None, visible\n", host.Screen().Substring(0, 38).Replace("\r", ""));
    }

    [Fact]
    public void OthersNameTagsFaceTheLocalPlayer()
    {
        host.Start("Ann", "Bob");
        Do(Turn(30));
        Assert.Equal(120, Kitchen.Get<Canvas>(Bob, "nameCanvas").transform.eulerAngles.y, 2);
    }

    [Fact]
    public void CallsFromOtherScreens()
    {
        host.Start("Ann", "Bob");
        // These calls come in as if from other screens: a rename, third person turned off, and a
        // score set before the list is refreshed.
        Bob.SetDisplayName("Zoe Lee");
        Bob.TurnThirdPersonOnOff(false);
        Do("tab");
        // The tag width follows the name: 82 here, against 42 for "Ann".
        Assert.Contains("name tag \"Zoe Lee\" 82 wide", host.Screen());
        Assert.Contains("Player list: Ann 0 | Zoe Lee 0", host.Screen());
        Assert.False(Kitchen.Get<Canvas>(Bob, "nameCanvas").gameObject.activeSelf);
        Assert.False(Kitchen.Get<ItemDisplay>(Bob, "itemDisplay").gameObject.activeSelf);
        Bob.Score = 4;
        // The new score shows in the list only once UpdatePlayerListNames runs.
        You.UpdatePlayerListNames(false);
        Assert.Contains("Zoe Lee 4", host.Screen());
    }
}
