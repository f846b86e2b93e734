/*
 * Base visitor with pass-through defaults: Premap and Postmap return the sequence unchanged, the
 * DescentInfo hooks do nothing, and ShouldDescend always returns true.
 */
using System;
namespace MultiValue {
public class MVRemapSequencesVisitor {
    public virtual MVValueSequence Premap(MVValueSequence seq) {
        return seq;
    }
    public virtual void DescentInfo_Reset() {
    }
    public virtual void DescentInfo_Parent(MVValueSequence parentSeq) {
    }
    public virtual void DescentInfo_Child(MVValueSequence childSeq) {
    }
    public virtual void DescentInfo_IsIdSeq(Boolean isIdSeq) {
    }
    public virtual Boolean ShouldDescend() {
        return true;
    }
    public virtual MVValueSequence Postmap(MVValueSequence seq) {
        return seq;
    }
}
}
