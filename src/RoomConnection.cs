using UnityEngine;
using System;

// A datatype that combines the target room and the door between the non-target room and the target room.
[Serializable]
public struct RoomConnection
{
    public RoomConnection(Room room, Door door)
    {
        this.room = room;
        this.door = door;
    }

    public Room  room;
    public Door door;
}
