/*
 * Minion behaviour base that narrows the inherited state and NPC properties; getters give null for
 * non-minion objects.
 */
namespace DraroZo.Avatar
{
    public abstract class MinionBehaviour : NPCBehaviour
    {
        protected new MinionStateData _npcStateData { get { return base._npcStateData as MinionStateData; } set { base._npcStateData = value; } }
        protected new BaseMinion _npc { get { return base._npc as BaseMinion; } set { base._npc = value; } }
    }
}
