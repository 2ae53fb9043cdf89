/*
 * Pins down the rules behind the recipe list: how category and search combine and follow the
 * game's language, and which items the dismantle tab counts. It also covers how each sort order
 * breaks ties, how items fall into categories, how the VNEI browser is filtered and sorted by the
 * window's controls, and how a skin folder's sprite table is read. Tests run scripted sessions
 * through Run.Of, adding the --vnei flag or a copied host folder where needed.
 */
using System.IO;
using Xunit;

namespace Tests;

/// <summary>The rules the list rests on: Recipes.Filter, Sorting, Categories.Of, Vnei's Order and Shown, Skin's table.</summary>
public class ListRules
{
    private const string Grid = "body/grid/viewport/content/";

    [Fact]
    public void Filter_joins_category_and_search_and_searches_the_shown_language()
    {
        // The search is typed with the tools category still selected, so Recipes: 1 reflects both
        // filters at once. After the switch to Russian the query matches the translated name, and
        // all removes the category filter.
        var run = Run.Of(@"open workbench 1
click categories/viewport/content/category tools
type toolbar/search bronze
screen
language Russian
type toolbar/search щит
click categories/viewport/content/category all
screen");
        Assert.Contains("body/total row/total: \"Recipes: 1\"", run.Screen(0));
        Assert.Contains(Grid + "card/name: \"Bronze pickaxe\"", run.Screen(0));
        Assert.Contains("body/total row/total: \"Всего рецептов: 1\"", run.Screen(1));
        Assert.Contains(Grid + "card/name: \"Деревянный щит\"", run.Screen(1));
    }

    [Fact]
    public void Dismantle_only_available_leaves_out_the_hotbar_and_what_cant_be_taken_apart_here()
    {
        // The first screen is the narrower list, without the wood arrow. The click on the box
        // brings the count to seven, the wood arrow and bronze sword included.
        var run = Run.Of("open workbench 1\nclick tabs/tab 2\nscreen\nclick toolbar/available\nscreen");
        Assert.Contains("body/total row/total: \"Recipes: 2\"", run.Screen(0));
        Assert.DoesNotContain("\"Wood arrow\"", run.Screen(0));
        Assert.Contains("body/total row/total: \"Recipes: 7\"", run.Screen(1));
        Assert.Contains("name: \"Wood arrow\"", run.Screen(1));
        Assert.Contains("name: \"Bronze sword\"", run.Screen(1));
    }

    [Fact]
    public void Sorting_orders_break_their_ties_by_name_then_the_higher_quality()
    {
        // The second half gives a third bronze sword at quality 3, then sorts the dismantle tab by
        // name, so two cards share a name.
        var run = Run.Of(@"open workbench 1
screen
click toolbar/sort
click sort popup/sort 2
screen
open workbench 2
give SwordBronze 1 3
click tabs/tab 2
click toolbar/available
click toolbar/sort
click sort popup/sort 1
screen");
        // Default: what can be made first, by name among equals.
        Assert.Contains(Grid + "card#13/name: \"Wood shield\"", run.Screen(0));
        Assert.Contains(Grid + "card#14/name: \"Bronze\"", run.Screen(0));
        // By station level: the hands' recipes (level 0) first.
        Assert.Contains(Grid + "card#4/name: \"Torch\"", run.Screen(1));
        Assert.Contains(Grid + "card#5/name: \"Crude bow\"", run.Screen(1));
        // The two bronze swords tie on name, so the higher quality comes first: card#2 is quality
        // 3 and card#3 is quality 1.
        Assert.Contains(Grid + "card#2/name: \"Bronze sword\"", run.Screen(2));
        Assert.Contains(Grid + "card#2/quality: \"3\"", run.Screen(2));
        Assert.Contains(Grid + "card#3/quality: \"1\"", run.Screen(2));
    }

    [Fact]
    public void Categories_of_items_by_type_and_skill()
    {
        string screen = Run.Of("open workbench 1\nscreen").Screen();
        // The counts add up to 4+1+1+1+1+4+4+1+1+2+0+1 = 21, the full recipe total. Trophies is
        // listed even at 0.
        foreach (string count in new[] { "Melee (4)", "Ranged (1)", "Magic (1)", "Arrows and bolts (1)", "Shields (1)", "Armor (4)",
                     "Tools (4)", "Food (1)", "Meads (1)", "Materials (2)", "Trophies (0)", "Other (1)" })
            Assert.Contains("(button) \"" + count + "\"", screen);
    }

    [Fact]
    public void Vnei_shows_only_our_category_while_ours_is_on_and_sorts_by_weight()
    {
        // With ours on, the VNEI cells follow the window's tools category, four of them, so there
        // is no cell 4. Turning ours off and stepping back lands the sort on By weight, which
        // orders the cells lightest first.
        var run = Run.Of(@"open workbench 1
click tabs/tab 3
click vnei bar/ours
click categories/viewport/content/category tools
screen
click vnei bar/ours
click vnei bar/previous
screen", "--vnei");
        Assert.Contains("vnei/VNEI/root/cells/cell 0/name: \"Stone axe\"", run.Screen(0));
        Assert.DoesNotContain("cell 4/name", run.Screen(0));
        Assert.Contains("vnei bar/sort: \"By weight\"", run.Screen(1));
        Assert.Contains("vnei/VNEI/root/cells/cell 0/name: \"Wood arrow\"", run.Screen(1));
        Assert.Contains("vnei/VNEI/root/cells/cell 1/name: \"Honey\"", run.Screen(1));
    }

    [Fact]
    public void Skin_folder_replaces_the_bundled_one_skipping_short_rows_and_stopping_at_a_bad_one()
    {
        // The host folder is copied to a temporary one, so the skin folder added to it stays out
        // of the shared host.
        string host = Directory.CreateTempSubdirectory("craftmenu-host").FullName;
        foreach (string file in Directory.GetFiles(Run.HostFolder)) File.Copy(file, Path.Combine(host, Path.GetFileName(file)));
        string skin = Directory.CreateDirectory(Path.Combine(host, "skin")).FullName;
        File.WriteAllBytes(Path.Combine(skin, "atlas.png"), File.ReadAllBytes(Path.Combine(Run.HostFolder, "..", "..", "..", "..", "src", "skin", "atlas.png")));
        // Full rows have nine tab-separated fields. The three-field short row is skipped, so two
        // sprites load.
        File.WriteAllText(Path.Combine(skin, "atlas.tsv"), "tab_craft\t0\t0\t64\t64\t0\t0\t0\t0\nshort\t1\t2\ntab_upgrade\t64\t0\t64\t64\t0\t0\t0\t0\n");
        var run = Run.Of("open workbench 1\nscreen", host: host);
        Assert.Contains("skin: 2 sprites from " + skin, run.Output);
        Assert.Contains("tabs/tab 1/icon [CraftMenu tab_upgrade]", run.Screen());
        // The appended row has x where a number belongs. Loading stops there with a warning, so
        // tab_upgrade from before stays and tab_dismantle after it never loads.
        File.AppendAllText(Path.Combine(skin, "atlas.tsv"), "bad\tx\t0\t64\t64\t0\t0\t0\t0\ntab_dismantle\t0\t64\t64\t64\t0\t0\t0\t0\n");
        var bad = Run.Of("open workbench 1\nscreen", host: host);
        Assert.Contains("[Warning:CraftMenu] skin:", bad.Output);
        Assert.Contains("tabs/tab 1/icon [CraftMenu tab_upgrade]", bad.Screen());
        Assert.DoesNotContain("tabs/tab 2/icon", bad.Screen());
    }
}
