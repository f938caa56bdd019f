/*
 * Item container whose entries are BaseGuideItemControl rows.
 */
using ni.ui;
namespace rescueteam.ui.extra;

public class BaseGuideItemContainer: ItemContainer<BaseGuideItemControl>
{
    
}
