/*
 * Builds the line grid of a GridObject as two sets of parallel lines, coloured by step level. Each
 * step level halves the cell size of the one before it. The step sizes and step spacings are
 * written into static lists that GridObject reads and that every grid shares, so the most recent
 * build sets them for all grids. The coarsest level is then whitened, and the whole grid is
 * rotated 45 degrees and squashed to half height.
 */
using Collections;
using ni.animation.mesh;
using ni.game.based;
using ni.ui.controls;
using ni.utils.math;
using Spots;
using UnityEngine;

namespace App.Coloring
{
    public abstract class GridFactory : GridObject
    {
        public static GridObject CreateGrid(float size, int steps)
        {
            // The object is created here, and BuildGrid then fills it.
            GridObject grid = BaseObject.startObjectCreation<GridObject>();
            BuildGrid(grid, size, steps);
            return grid;
        }

        // В задаче только размер 100 и 6 шагов, но так полигибче. По дефолту +- 70
        public static void BuildGrid(GridObject grid, float size, int steps)
        {
            // Dividing by the square root of 2 turns a size of 100 into about 70.7, which is the
            // "+- 70" in the comment above.
            size /= NIMathUtils.SQRT2;
            // Six is the cap because GridObject has six line buckets and six colours.
            if (steps > 6)
                steps = 6;

            mySizes.clear();
            mySteps.clear();

            grid.onObjectCreated();
            grid.myGridSteps = steps;

            // With 6 steps, mySteps becomes 64, 32, 16, 8, 4, 2 and mySizes becomes 70.7, 35.4,
            // 17.7, 8.8, 4.4, 2.2. After the loop, size is about 70.7 / 64 = 1.105.
            for (int i = 0; i < steps; i++)
            {
                mySizes.set(i, size);
                size /= 2;

                mySteps.set(i, 1 << (steps - i));
            }

            const int NUM_GRID_UNITS = 7000;

            // в одну сторону
            int verticalCount = (int)(NUM_GRID_UNITS /
                          size);

            // The spacing is 1/100 of that final size, about 0.011 in the example.
            float spacing = size /
                      100;

            BaseObject holder = grid.myGridHolder;

            float startX, endX;

            float startY = -10000;
            float endY = 10000;

            // Each column gets at most one line, at the first step index whose step divides it.
            // Column 0 and column 64 fall at index 0, column 32 at index 1 and column 2 at index
            // 5. With 6 steps the smallest step is 2, so odd columns get no line. Negative columns
            // work too, because a negative remainder is still 0 for multiples.
            for (int column = -verticalCount; column < verticalCount; column++)
            {
                startX = column * spacing;

                for (int stepIndex = 0; stepIndex < mySteps.GetCount(); stepIndex++)
                {
                    // если текущий номер
                    // кратен шагу, то стройм линию сетки
                    int step = mySteps.get(stepIndex);

                    if (column % step == 0)
                    {
                        // на весь экран
                        grid.AddGridLine(startX, startY, startX, endY, stepIndex, holder);
                        break;
                    }
                }
            }

            int horizontalCount = (int)(NUM_GRID_UNITS /
                           size);

            // в две стороны
            startX = -10000;
            endX = 10000;

            // Builds the horizontal lines with the same rule as the columns, spanning the same
            // -10000 to 10000 range.
            for (int row = -horizontalCount; row < horizontalCount; row++)
            {
                startY = row * spacing;

                for (int stepIndex = 0; stepIndex < mySteps.GetCount(); stepIndex++)
                {
                    int step = mySteps.get(stepIndex);

                    if (row % step == 0)
                    {
                        grid.AddGridLine(startX, startY, endX, startY, stepIndex, holder);
                        break;
                    }
                }
            }

            // Bucket 0 holds the coarsest lines. They start white, while the other levels keep
            // their palette colours.
            ItemList<Line> firstStepLines = grid.myLines[0];

            // красит все линии в белый цвет
            for (int i = firstStepLines.GetCount() - 1; i >= 0; i--)
                SetLineColor(firstStepLines.get(i), Color.white, 0.5F);

            // The 45 degree rotation is applied to the holder, and the half-height scale to the
            // grid.
            holder.transform.localRotation = Quaternion.Euler(0, 0, 45);
            grid.transform.localScale = new Vector3(1, 0.5F, 1);
        }
    }
}
