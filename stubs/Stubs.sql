create table tbUserPriv(usernum int, priv text);
create table tbFlow(flowid text primary key, flowname text);
create table tbFlowNode(flowid text, nodeid text, nodename text, nodeidx int);
create table tbFlowStay(flowid text, itemid int, nodeid text, usernum int);
create table tbFlowHistory(flowid text, itemid int, nodeid text, operation text, optime text, usernum int, state int);
