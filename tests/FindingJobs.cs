/*
 * Exercises the ways a player narrows and orders the recipe grid: category buttons with counts in
 * their tooltips, text search, the only-available box, the sort popup, favourites, grid and list
 * views, and biome badges. Each test scripts clicks, typing, wheel turns and setting changes
 * through Run.Of and matches lines of the screen snapshots.
 */
using Xunit;

namespace Tests;

/// <summary>Finding a recipe — categories, search, only available, sort, favourites, views, biomes.</summary>
public class FindingJobs
{
    /// <summary>
    /// Path prefix of the grid's cards. Numbered cards read card#n, but a lone result is just card,
    /// as the one-recipe tests expect.
    /// </summary>
    private const string Grid = "body/grid/viewport/content/";

    [Fact]
    public void Categories_filter_count_in_their_tooltips_scroll_by_the_wheel_and_fit_the_row()
    {
        // One wheel step moves the category row from 0.00 to 0.34 of its range. The second figure
        // depends on CategoriesInRow: 519 by default against 1377 with four to a row.
        var run = Run.Of("open workbench 1\nscreen\nclick categories/viewport/content/category armor\nwheel categories -1\nscreen");
        Assert.Contains("categories (scroll 0.00 of 519)", run.Screen(0));
        Assert.Contains("category armor (button) \"Armor (4)\"", run.Screen(0));
        Assert.Contains("body/total row/total: \"Recipes: 4\"", run.Screen(1));
        Assert.Contains(Grid + "card#0/name: \"Deer hide cape\"", run.Screen(1));
        Assert.Contains("categories (scroll 0.34 of 519)", run.Screen(1));
        var four = Run.Of("open workbench 1\nscreen", cfg: "[Filter]\nCategoriesInRow = 4\n");
        Assert.Contains("categories (scroll 0.00 of 1377)", four.Screen());
    }

    [Fact]
    public void Search_finds_by_shown_name_or_by_prefab_name()
    {
        // Setting Window.Width rebuilds the window between the second search and its screen.
        var run = Run.Of("open workbench 1\ntype toolbar/search wood sh\nscreen\ntype toolbar/search axestone\nenter\nset Window.Width 700\nscreen\ntype toolbar/search\nscreen");
        Assert.Contains("body/total row/total: \"Recipes: 1\"", run.Screen(0));
        // The lower-case wood sh matches the shown name Wood shield. axestone matches Stone axe
        // only by its prefab name, AxeStone.
        Assert.Contains(Grid + "card/name: \"Wood shield\"", run.Screen(0));
        Assert.Contains(Grid + "card/name: \"Stone axe\"", run.Screen(1));
        // A rebuild keeps the search in its field; emptying the field shows every recipe again.
        Assert.Contains("toolbar/search/Text Area/Text: \"axestone\"", run.Screen(1));
        Assert.Contains("body/total row/total: \"Recipes: 21\"", run.Screen(2));
    }

    [Fact]
    public void Only_available_by_the_box_and_by_its_label()
    {
        // The box and its label flip the same filter: the first click narrows 21 recipes to 14,
        // and the label click restores all 21.
        var run = Run.Of("open workbench 1\nclick toolbar/available\nscreen\nclick toolbar/available label\nscreen");
        Assert.Contains("body/total row/total: \"Recipes: 14\"", run.Screen(0));
        Assert.Contains("toolbar/available/mark [CraftMenu check]", run.Screen(0));
        Assert.Contains("body/total row/total: \"Recipes: 21\"", run.Screen(1));
        Assert.DoesNotContain("toolbar/available/mark", run.Screen(1));
    }

    [Fact]
    public void Sort_popup_offers_five_orders_and_sorts_by_the_one_picked()
    {
        var run = Run.Of("open workbench 1\nclick toolbar/sort\nscreen\nclick sort popup/sort 4\nscreen");
        // The popup is matched by its label texts alone. The pick that follows is index 4, the
        // fifth order, By weight.
        foreach (string name in new[] { "Default", "By name", "By station level", "By biome", "By weight" })
            Assert.Contains(": \"" + name + "\"", run.Screen(0));
        Assert.Contains("toolbar/sort/text: \"By weight\"", run.Screen(1));
        // By weight puts the arrows first, the lightest recipe here. Picking an order also closes
        // the popup.
        Assert.Contains(Grid + "card#0/name: \"Wood arrow x20\"", run.Screen(1));
        Assert.DoesNotContain("sort popup", run.Screen(1));
    }

    [Fact]
    public void Favourites_by_the_cards_star_marked_on_the_card_and_shown_alone()
    {
        // The star is on the card, which shows Club on opening, so the favourites view holds that
        // one recipe.
        var run = Run.Of("open workbench 1\nclick body/card/portrait/star\nclick toolbar/favourites\nscreen");
        Assert.Contains(Grid + "card/favourite [CraftMenu favorite]", run.Screen());
        Assert.Contains("body/total row/total: \"Recipes: 1\"", run.Screen());
        Assert.Contains(Grid + "card/name: \"Club\"", run.Screen());
    }

    [Fact]
    public void Views_grid_or_list_columns_text_size_and_the_wheel_binding_cards()
    {
        var run = Run.Of(@"open workbench 1
click body/total row/columns more
click body/total row/text larger
screen
hold LeftControl
wheel body/grid 1
release LeftControl
screen
click toolbar/list
wheel body/grid -2
screen
click toolbar/grid
set Grid.Columns 3
wait 1
wheel body/grid -3
hold LeftControl
wheel body/grid 1
screen");
        // Columns more takes the grid to 5 columns. In the next screen, Ctrl with a wheel step of
        // 1 takes it back to 4.
        Assert.Contains("body/total row/columns: \"5\"", run.Screen(0));
        Assert.Contains("body/total row/text size: \"110%\"", run.Screen(0));
        Assert.Contains("body/total row/columns: \"4\"", run.Screen(1));
        // The list view has no columns, so the count reads a dash, and the plain wheel scrolls the
        // list instead.
        Assert.Contains("body/total row/columns: \"—\"", run.Screen(2));
        Assert.Contains("body/grid (scroll 0.15 of 267)", run.Screen(2));
        Assert.Contains(Grid + "card#0/name: \"Flint spear\"", run.Screen(2));
        // Ctrl + wheel at the columns' end leaves them, and the grid, where they were.
        Assert.Contains("body/total row/columns: \"3\"", run.Screen(3));
        Assert.Contains("body/grid (scroll 0.00 of 365)", run.Screen(3));
    }

    [Fact]
    public void Biomes_badge_each_card_with_its_trophy_and_sort_the_grid()
    {
        // Screen(0) is the default order with its badges. Screen(1) follows the pick of index 3,
        // By biome.
        var run = Run.Of("open workbench 1\nscreen\nclick toolbar/sort\nclick sort popup/sort 3\nscreen");
        Assert.Contains(Grid + "card#0/badge [TrophyEikthyr]", run.Screen(0));
        Assert.Contains(Grid + "card#14/name: \"Bronze\"", run.Screen(0));
        Assert.Contains(Grid + "card#14/badge [TrophyTheElder]", run.Screen(0));
        // By biome, Iron greaves with its Bonemass badge comes after Staff of embers.
        Assert.Contains(Grid + "card#18/name: \"Staff of embers\"", run.Screen(1));
        Assert.Contains(Grid + "card#19/name: \"Iron greaves\"", run.Screen(1));
        Assert.Contains(Grid + "card#19/badge [TrophyBonemass]", run.Screen(1));
    }
}
