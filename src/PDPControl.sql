create table tbModuleInfo(moduleid integer primary key, modulename text, moduletype text, modulearg text, modulepriv text, pmoduleid int, moduleidx int);
create table tbConfigColumn(tabletype text, tablegroup text, title text, colkey text, minwidth int, align text, coltype text, colidx int);
create table tbFlowListColumn(flowid text, title text, colkey text, width int, align text, colidx int);
create table tbFlowSearch(flowid text, title text, ctrltype text, source text, field text, colidx int);
create table tbTableEditColumn(tablename text, title text, colname text, isidentity text, coltype text, source text, width int, minwidth int, isfilter text, colidx int);
