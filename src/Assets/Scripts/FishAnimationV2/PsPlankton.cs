/*
 * Field object that adds nothing to the shared base behaviour.
 */
namespace ValbeZo
{
    internal class PsPlankton : PsGameFieldObjectBase
    {

    }
}
